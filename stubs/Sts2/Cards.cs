// Plain stand-in for the game's MegaCrit.Sts2.Core.Entities.Cards namespace.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Entities.Cards;

public enum PileType { Deck, Hand }

public enum CardRarity { Basic, Common, Uncommon, Rare }

public enum CardType { Attack, Skill, Power, Quest }

public static class CardRarityExtensions
{
    /// <summary>Rare is the highest rarity and stays Rare.</summary>
    public static CardRarity GetNextHighestRarity(this CardRarity rarity) => rarity switch
    {
        CardRarity.Basic => CardRarity.Common,
        CardRarity.Common => CardRarity.Uncommon,
        _ => CardRarity.Rare,
    };
}

public class CardPile(PileType type)
{
    private readonly List<CardModel> _cards = new();

    public PileType Type { get; } = type;
    public IReadOnlyList<CardModel> Cards => _cards;

    public event Action? CardAddFinished;
    public event Action? CardRemoveFinished;
    public event Action? ContentsChanged;

    // Not inlined, so a Harmony patch on it is seen by every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddInternal(CardModel card)
    {
        _cards.Add(card);
        card.Pile = this;
    }

    public void RemoveInternal(CardModel card)
    {
        if (_cards.Remove(card)) card.Pile = null;
    }

    public void InvokeCardAddFinished() => CardAddFinished?.Invoke();
    public void InvokeCardRemoveFinished() => CardRemoveFinished?.Invoke();
    public void InvokeContentsChanged() => ContentsChanged?.Invoke();
}
