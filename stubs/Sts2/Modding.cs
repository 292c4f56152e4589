// Plain stand-in for the game's MegaCrit.Sts2.Core.Modding namespace.
using System;

namespace MegaCrit.Sts2.Core.Modding;

/// <summary>Names the static method that the mod loader calls once the mod's dll is loaded.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ModInitializerAttribute(string methodName) : Attribute
{
    public string MethodName { get; } = methodName;
}

public class ModManifest
{
    public string? id;
    public string? name;
    public string? description;
}

public class Mod
{
    public ModManifest? manifest;
}
