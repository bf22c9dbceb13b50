/*
 * Compile-time switch; IsKOR is a const set to false, fixed at build.
 */
namespace StorageService.DalsaNix.Common;

public static class FeatureFlags
{
    public const bool IsKOR = false;
}
