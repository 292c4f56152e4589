// Plain stand-in for the game's MegaCrit.Sts2.Core.Context namespace.
using MegaCrit.Sts2.Core.Entities.Players;

namespace MegaCrit.Sts2.Core.Context;

public static class LocalContext
{
    /// <summary>The local player's id in a networked game; null in a single-player run.</summary>
    public static ulong? NetId { get; set; }

    public static bool IsMe(Player player) => player.NetId == NetId;
}
