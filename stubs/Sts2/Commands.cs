// Plain stand-in for the game's MegaCrit.Sts2.Core.Commands namespace.
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public struct CardPileAddResult
{
    public bool success;
}

public static class CardPileCmd
{
    /// <summary>Puts the card into its owner's pile of that type; fails without an owner or such a pile.</summary>
    public static Task<CardPileAddResult> Add(CardModel card, PileType type)
    {
        var pile = type == PileType.Deck ? card.Owner?.Deck : null;
        pile?.AddInternal(card);
        return Task.FromResult(new CardPileAddResult { success = pile != null });
    }

    public static Task RemoveFromDeck(IReadOnlyList<CardModel> cards)
    {
        foreach (var card in cards) card.Owner?.Deck.RemoveInternal(card);
        return Task.CompletedTask;
    }
}
