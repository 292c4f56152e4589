// Plain stand-in for the game's MegaCrit.Sts2.Core.Localization namespace.
namespace MegaCrit.Sts2.Core.Localization;

public class LocManager
{
    /// <summary>Null until the host sets it.</summary>
    public static LocManager? Instance { get; set; }

    /// <summary>The game's language code, such as "eng" or "zhs".</summary>
    public string Language { get; set; } = "eng";
}
