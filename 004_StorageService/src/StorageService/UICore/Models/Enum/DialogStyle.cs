/*
 * Which buttons a dialog shows: none, Cancel, OK, or both.
 */
namespace StorageService.UICore.Models.Enum;

public enum DialogStyle
{
    NotUseBtn,
    UseBtnCancel,
    UseBtnOk,
    UseBtnCancelOk
}
