// Stand-in for RedLoader: its log, its config files and its Unity extensions.
using UnityEngine;

namespace RedLoader;

public static class RLog
{
    public static void Msg(string message) => Console.WriteLine(message);
}

public record ConfigCategory(string Identifier, string DisplayName, string FileName);

public static class ConfigSystem
{
    public static ConfigCategory CreateFileCategory(string identifier, string displayName, string fileName) => new ConfigCategory(identifier, displayName, fileName);
}

public static class UnityExtensions
{
    // Searches every descendant, the direct children first
    public static Transform FindDeepChild(this Transform parent, string name) =>
        parent.children.FirstOrDefault(c => c.name == name) ?? parent.children.Select(c => c.FindDeepChild(name)).FirstOrDefault(t => t != null);

    public static List<Transform> GetChildren(this GameObject gameObject) => gameObject.transform.children.ToList();
}
