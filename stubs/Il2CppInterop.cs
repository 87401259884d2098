// Stand-in for Il2CppInterop's array of references to IL2CPP objects, kept here as a plain .NET array.
using System.Collections;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppReferenceArray<T> : IEnumerable<T>
{
    private readonly T[] items;

    public Il2CppReferenceArray(T[] items)
    {
        this.items = items;
    }

    /// <summary>
    /// Read-only here; Il2CppInterop's indexer also sets.
    /// </summary>
    public T this[int index] => items[index];

    public int Count => items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

    public static implicit operator Il2CppReferenceArray<T>(T[] items) => new Il2CppReferenceArray<T>(items);
}
