/*
 * Reports a fixed brand: GetBrandName returns Brand.LW and only IsLW returns true. Nothing is
 * checked at run time.
 */
using StorageService.UICore.Models.Enum;

namespace StorageService.UICore.Common;

public static class ProductUtil
{
    public static Brand GetBrandName() => Brand.LW;
    public static bool IsZENDAVO()
    {
        return false;
    }

    public static bool IsNW()
    {
        return false;
    }
    public static bool IsLW()
    {
        return true;
    }

    public static bool IsKOR()
    {
        return false;
    }

}
