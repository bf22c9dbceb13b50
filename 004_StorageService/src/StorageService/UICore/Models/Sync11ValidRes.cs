/*
 * Holds the "ok" result string for Sync11 validation responses.
 */
namespace StorageService.UICore.Models;

public static class Sync11ValidRes
{
    public const string Ok = "ok";
}
