// Plain stand-in for the game's MegaCrit.Sts2.Core.Runs namespace.
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Runs;

public class RunState
{
    public CardModel CreateCard(CardModel canonical, Player owner)
    {
        var card = canonical.ToMutable();
        card.Owner = owner;
        return card;
    }
}

public class RunManager
{
    public static RunManager? Instance { get; set; }
    public RewardSynchronizer RewardSynchronizer { get; } = new();
}

public class RewardSynchronizer
{
    /// <summary>Cards the local player obtained; in the game they are sent to the other players.</summary>
    public List<CardModel> ObtainedCards { get; } = new();

    public void SyncLocalObtainedCard(CardModel card) => ObtainedCards.Add(card);
}
