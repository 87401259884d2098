// Stand-in for Unity's engine: a scene graph of objects and components, no rendering.
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;

    public virtual string name { get; set; }

    // Unity's null: a destroyed object compares equal to null and is false
    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = original.Copy();
        copy.name = original.name + "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }

    /// <summary>
    /// Destruction takes effect at once here, where Unity defers it to the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject)
        {
            gameObject.transform.SetParent(null);
            gameObject.MarkDestroyed();
        }
        obj.destroyed = true;
    }
}

public class MissingReferenceException(string message) : Exception(message);

public class GameObject : Object
{
    internal List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; private set; }

    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value) => activeSelf = value;

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    internal GameObject Copy()
    {
        var copy = (GameObject)MemberwiseClone();
        copy.components = components.Select(c => c.CopyTo(copy)).ToList();
        copy.transform = (Transform)copy.components[0];
        copy.transform.parent = null;
        copy.transform.children = new();
        foreach (var child in transform.children)
        {
            child.gameObject.Copy().transform.SetParent(copy.transform);
        }
        return copy;
    }

    internal void MarkDestroyed()
    {
        destroyed = true;
        components.ForEach(c => c.destroyed = true);
        transform.children.ForEach(c => c.gameObject.MarkDestroyed());
    }
}

public class Component : Object
{
    private GameObject owner;

    public GameObject gameObject
    {
        get => this ? owner : throw new MissingReferenceException($"The {GetType().Name} of {owner.name} has been destroyed");
        internal set => owner = value;
    }

    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component CopyTo(GameObject copy)
    {
        // A shallow copy: references such as a renderer's bones still point at the original's
        // objects, where Unity's Instantiate points references inside the copied hierarchy at the
        // copies.
        var component = (Component)MemberwiseClone();
        component.owner = copy;
        return component;
    }
}

public class MonoBehaviour : Component
{
}

public class Transform : Component
{
    internal Transform parent;
    internal List<Transform> children = new();

    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

    public Transform GetParent() => parent;

    public void SetParent(Transform newParent) => SetParent(newParent, true);

    // Positions are kept as they are set: there is no transform math in this stand-in
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform Find(string path) => path.Split('/').Aggregate(this, (t, name) => t?.children.FirstOrDefault(c => c.name == name));
}

public class Material : Object
{
    public Shader shader { get; set; }
}

public class Shader : Object
{
    /// <summary>
    /// Always gives a new shader of that name, where Unity returns null for a shader it can't find.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };
}

public class SkinnedMeshRenderer : Component
{
    public Il2CppReferenceArray<Transform> bones { get; set; } = new Transform[0];
    public Il2CppReferenceArray<Material> sharedMaterials { get; set; } = new Material[0];
    public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
    /// <summary>
    /// Returns the shared material itself, where Unity's material getter gives the renderer its own
    /// copy.
    /// </summary>
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    public uint renderingLayerMask { get; set; } = 1;
    public bool updateWhenOffscreen { get; set; }
    public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1f, 1f, 1f);
}

public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
}

public enum KeyCode
{
    F3
}

// Both set by the host for each frame
public static class Time
{
    /// <summary>
    /// Settable here, where Unity's Time.deltaTime is read-only.
    /// </summary>
    public static float deltaTime { get; set; }
}

public static class Input
{
    public static KeyCode[] keysDown { get; set; } = [];

    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}
