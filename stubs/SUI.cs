// Stand-in for SUI, the game's settings UI library: the type of a settings page's entry.
namespace SUI;

public static class SettingsRegistry
{
    public class SettingsEntry
    {
    }
}
