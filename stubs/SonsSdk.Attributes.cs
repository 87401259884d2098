// Stand-in for SonsSdk's asset attributes: a class's bundle, and the asset that fills each static property.
namespace SonsSdk.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class AssetBundleAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Property)]
public class AssetReferenceAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
