/*
 * Holds the name string used to refer to the settings window.
 */
namespace Models;

public static class WORKSWindowNames
{
    public const string SettingsWindow = "SettingsWindow";
}
