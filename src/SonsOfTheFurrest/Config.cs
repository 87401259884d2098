/*
 * Holds the mod's configuration category, which Init creates as a file-backed category named after
 * the mod and stored in SonsOfTheFurrest.cfg; the settings-closed hook does nothing.
 */
using RedLoader;
using SUI;

namespace SonsOfTheFurrest;

public static class Config
{
    public static ConfigCategory Category { get; private set; }

    private static SettingsRegistry.SettingsEntry _settingsEntry;

    public static void Init()
    {
        Category = ConfigSystem.CreateFileCategory(nameof(SonsOfTheFurrest), nameof(SonsOfTheFurrest), nameof(SonsOfTheFurrest) + ".cfg");
    }

    public static void OnSettingsUiClosed()
    {
    }
}
