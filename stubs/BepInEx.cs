// Stand-in for BepInEx, the mod loader: the plug-in base class and the attributes it reads.
using System;

namespace BepInEx;

public abstract class BaseUnityPlugin
{
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID, Name, Version;

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags
    {
        HardDependency = 1
    }

    public string DependencyGUID;

    public BepInDependency(string DependencyGUID, DependencyFlags Flags) => this.DependencyGUID = DependencyGUID;
}
