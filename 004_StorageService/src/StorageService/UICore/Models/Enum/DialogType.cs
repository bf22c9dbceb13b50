/*
 * Distinguishes a normal dialog from a warning dialog.
 */
namespace StorageService.UICore.Models.Enum;

public enum DialogType
{
    Normal,
    Warning
}
