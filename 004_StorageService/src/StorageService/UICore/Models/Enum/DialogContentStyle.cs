/*
 * Layout choices for a dialog's body content, combining bullets and hyperlinks.
 */
namespace StorageService.UICore.Models.Enum;

public enum DialogContentStyle
{
    UseContentOnly,
    UseContentOnlyWithButlleted,
    UseContentAndHyperlink,
    UseContentWithButlletedAndHyperLink,
    DataObjectUsingGray800
}
