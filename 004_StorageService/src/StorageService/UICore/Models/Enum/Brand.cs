/*
 * Brand values: ProductUtil reports one, and the onboard window takes one.
 */
namespace StorageService.UICore.Models.Enum;

public enum Brand
{
    ZENDAVO,
    NW,
    LW,
    KOR
}
