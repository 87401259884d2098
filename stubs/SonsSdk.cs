// Stand-in for SonsSdk and the RedLoader side that loads a mod: the host calls Load, StartGame and UpdateWorld.
using System.Reflection;
using HarmonyLib;
using RedLoader;
using SonsSdk.Attributes;
using UnityEngine;

namespace SonsSdk;

public abstract class SonsMod
{
    protected bool HarmonyPatchAll { get; set; }

    protected Action OnWorldUpdatedCallback { get; set; }

    protected virtual void OnInitializeMod()
    {
    }

    protected virtual void OnSdkInitialized()
    {
    }

    protected virtual void OnGameStart()
    {
    }

    public static T Load<T>() where T : SonsMod, new()
    {
        var mod = new T();
        var assembly = typeof(T).Assembly;
        if (mod.HarmonyPatchAll)
        {
            new Harmony(assembly.GetName().Name).PatchAll(assembly);
        }
        foreach (var type in assembly.GetTypes())
        {
            var bundle = type.GetCustomAttribute<AssetBundleAttribute>();
            if (bundle == null)
            {
                continue;
            }
            // The bundle is read as a text file beside the mod's assembly, where SonsSdk loads a
            // Unity asset bundle.
            var assets = ReadBundle(Path.Combine(Path.GetDirectoryName(assembly.Location), bundle.Name));
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                var reference = property.GetCustomAttribute<AssetReferenceAttribute>();
                if (reference != null)
                {
                    property.SetValue(null, assets.GetValueOrDefault(reference.Name));
                }
            }
        }
        mod.OnInitializeMod();
        mod.OnSdkInitialized();
        return mod;
    }

    public void StartGame() => OnGameStart();

    public void UpdateWorld(float deltaTime, params KeyCode[] keysDown)
    {
        Time.deltaTime = deltaTime;
        Input.keysDown = keysDown;
        OnWorldUpdatedCallback?.Invoke();
    }

    // A bundle here is text: a line an object, indented two spaces under its parent. "NAME material" is a material;
    // "NAME mesh BONE..." gives the object a SkinnedMeshRenderer, its bones named objects above it, and a material NAME.
    private static Dictionary<string, UnityEngine.Object> ReadBundle(string path)
    {
        var assets = new Dictionary<string, UnityEngine.Object>();
        var parents = new List<Transform>();
        foreach (var line in File.ReadLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith('#')))
        {
            var depth = (line.Length - line.TrimStart().Length) / 2;
            var words = line.Trim().Split(' ');
            if (words.Length > 1 && words[1] == "material")
            {
                assets[words[0]] = new Material { name = words[0] };
                continue;
            }
            var gameObject = new GameObject(words[0]);
            parents.RemoveRange(depth, parents.Count - depth);
            if (depth == 0)
            {
                assets[words[0]] = gameObject;
            }
            else
            {
                gameObject.transform.SetParent(parents[depth - 1]);
            }
            parents.Add(gameObject.transform);
            if (words.Length > 1)
            {
                var mesh = gameObject.AddComponent<SkinnedMeshRenderer>();
                mesh.bones = words.Skip(2).Select(bone => parents[0].FindDeepChild(bone)).ToArray();
                mesh.sharedMaterial = new Material { name = words[0] };
            }
        }
        return assets;
    }
}
