// Plain stand-in for the game's MegaCrit.Sts2.Core.Models namespace.
using System.Collections.Generic;
using System.Linq;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;

namespace MegaCrit.Sts2.Core.Models;

public sealed record ModelId(string Category, string Entry);

/// <summary>A card pool, such as one character's cards; pools compare by reference.</summary>
public class CardPoolModel;

public class CardModel(string entry, CardRarity rarity, CardPoolModel pool, CardType type)
{
    public ModelId Id { get; } = new("CARD", entry);
    public CardRarity Rarity { get; } = rarity;
    public CardPoolModel Pool { get; } = pool;
    public CardType Type { get; } = type;
    public bool IsRemovable { get; init; } = true;
    public bool ShouldShowInCardLibrary { get; init; } = true;
    public bool CanBeGeneratedByModifiers { get; init; } = true;
    public Player? Owner { get; set; }
    public CardPile? Pile { get; internal set; }
    public int BaseReplayCount { get; set; }
    public int CurrentUpgradeLevel { get; set; }

    public CardModel ToMutable()
    {
        var copy = (CardModel)MemberwiseClone();
        copy.Owner = null;
        copy.Pile = null;
        return copy;
    }
}

public static class ModelDb
{
    /// <summary>Every card of the game; the host fills it at start.</summary>
    public static List<CardModel> AllCards { get; } = new();

    public static T? GetByIdOrNull<T>(ModelId id) where T : CardModel =>
        AllCards.FirstOrDefault(c => c.Id == id) as T;
}
