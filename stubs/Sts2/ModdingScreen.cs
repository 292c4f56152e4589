// Plain stand-in for the game's MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen namespace.
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Modding;

namespace MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;

/// <summary>The modding screen's info panel for one mod.</summary>
public class NModInfoContainer
{
    public string? Title { get; private set; }
    public string? Description { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Fill(Mod mod)
    {
        Title = mod.manifest?.name;
        Description = mod.manifest?.description;
    }
}
