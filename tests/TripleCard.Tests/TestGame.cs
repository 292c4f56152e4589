/*
 * Builds a single-player test run for the mod's tests. The static constructor runs
 * ModEntry.Initialize once per process. Each instance installs its MainLoop as the thread's
 * synchronization context, clears the local net id, replaces RunManager and refills ModelDb with a
 * fixed card set. Add creates cards and drains the loop, and Deck renders the pile as strings for
 * assertions. Parallel tests are disabled because this setup writes static state.
 */
using System.Linq;
using System.Threading;
using MegaCrit.Sts2.Core;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Runs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TripleCard.Tests;

/// <summary>A single-player run with the mod loaded once, as the game joins it.</summary>
internal sealed class TestGame
{
    static TestGame() => ModEntry.Initialize();

    public readonly MainLoop Loop = new();
    public readonly Player Player = new(1) { RunState = new RunState() };

    public TestGame()
    {
        // Work posted from awaited code reaches Loop only while it is this thread's current
        // context.
        SynchronizationContext.SetSynchronizationContext(Loop);
        LocalContext.NetId = null;
        RunManager.Instance = new RunManager();
        CardPoolModel red = new(), green = new();
        // ModelDb.AllCards is static, so each new TestGame clears it before refilling.
        ModelDb.AllCards.Clear();
        ModelDb.AllCards.AddRange(new CardModel[]
        {
            new("RED_STRIKE", CardRarity.Basic, red, CardType.Attack),
            new("RED_SLASH", CardRarity.Common, red, CardType.Attack),
            new("RED_BOUND", CardRarity.Common, red, CardType.Skill) { IsRemovable = false },
            new("RED_FURY", CardRarity.Uncommon, red, CardType.Skill),
            // Sorts before RED_FURY, so only the quest rule keeps it out of rewards.
            new("RED_ERRAND", CardRarity.Uncommon, red, CardType.Quest),
            new("RED_SECRET", CardRarity.Rare, red, CardType.Power) { ShouldShowInCardLibrary = false },
            new("GREEN_STORM", CardRarity.Rare, green, CardType.Power),
        });
    }

    /// <summary>
    /// An upgraded RED_SLASH with no replays renders as "RED_SLASH r0 u1".
    /// </summary>
    public string[] Deck => Player.Deck.Cards.Select(c => $"{c.Id.Entry} r{c.BaseReplayCount} u{c.CurrentUpgradeLevel}").ToArray();

    /// <summary>Adds the cards to the deck one by one, running the main loop after each.</summary>
    public TestGame Add(params string[] entries)
    {
        foreach (var entry in entries)
        {
            // A trailing '+' is stripped for lookup, so "RED_SLASH+" finds RED_SLASH and the copy
            // then gets upgrade level 1.
            var card = Player.RunState!.CreateCard(ModelDb.GetByIdOrNull<CardModel>(new ModelId("CARD", entry.TrimEnd('+')))!, Player);
            if (entry.EndsWith('+')) card.CurrentUpgradeLevel = 1;
            CardPileCmd.Add(card, PileType.Deck);
            // Draining after each card lets work posted for one add finish before the next card is
            // added.
            Loop.RunUntilIdle();
        }
        return this;
    }
}
