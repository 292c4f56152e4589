// Plain stand-in for the game's MegaCrit.Sts2.Core.Entities.Players namespace.
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Runs;

namespace MegaCrit.Sts2.Core.Entities.Players;

public class Player(ulong netId)
{
    public ulong NetId { get; } = netId;
    public CardPile Deck { get; } = new(PileType.Deck);
    public RunState? RunState { get; set; }
}
