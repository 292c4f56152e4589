/*
 * xUnit tests of the fusion rules. An upgrade survives only when all three copies were upgraded.
 * Basic and unremovable cards never fuse. The reward rarity steps up, falling back to another pool
 * and skipping cards hidden from the library. A reward that completes a triple fuses in the same
 * scan. Another player's deck and other mods' info panels are left alone.
 */
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;
using Xunit;

namespace TripleCard.Tests;

public class RuleTests
{
    [Fact]
    public void Upgrade_KeptOnlyWhenAllThreeWereUpgraded()
    {
        // Two upgraded copies plus one plain copy fuse to u0; only three upgraded copies give u1.
        Assert.Equal("RED_SLASH r1 u0", new TestGame().Add("RED_SLASH+", "RED_SLASH+", "RED_SLASH").Deck[0]);
        Assert.Equal("RED_SLASH r1 u1", new TestGame().Add("RED_SLASH+", "RED_SLASH+", "RED_SLASH+").Deck[0]);
    }

    [Fact]
    public void NotEligible_BasicAndUnremovableCardsStay()
    {
        // RED_STRIKE is Basic and RED_BOUND has IsRemovable false, so all six cards stay unfused.
        var deck = new TestGame().Add("RED_STRIKE", "RED_STRIKE", "RED_STRIKE", "RED_BOUND", "RED_BOUND", "RED_BOUND").Deck;
        Assert.Equal(6, deck.Length);
        Assert.All(deck, d => Assert.EndsWith("r0 u0", d));
    }

    [Fact]
    public void RewardChoice_FallsBackToAnyPoolAndSkipsHiddenCards()
    {
        // Red's only Rare is not shown in the card library. The quest rule is guarded by
        // JobTests.Reward_FusionAddsUncommonOfSamePool, whose red Quest sorts first.
        Assert.Equal(["RED_FURY r1 u0", "GREEN_STORM r0 u0"], new TestGame().Add("RED_FURY", "RED_FURY", "RED_FURY").Deck);
        // GetNextHighestRarity keeps Rare as Rare, so three GREEN_STORM earn another GREEN_STORM.
        Assert.Equal(["GREEN_STORM r1 u0", "GREEN_STORM r0 u0"], new TestGame().Add("GREEN_STORM", "GREEN_STORM", "GREEN_STORM").Deck);
    }

    [Fact]
    public void Chain_RewardCompletingATripleFusesInTheSameScan()
    {
        // The three RED_SLASH fuse into one card, and its Uncommon reward, RED_FURY, makes a third
        // fury. That fuses too, and its Rare reward falls back to GREEN_STORM.
        var deck = new TestGame().Add("RED_FURY", "RED_FURY", "RED_SLASH", "RED_SLASH", "RED_SLASH").Deck;
        Assert.Equal(["RED_SLASH r1 u0", "RED_FURY r1 u0", "GREEN_STORM r0 u0"], deck);
    }

    [Fact]
    public void AnotherPlayer_DeckIsNotScanned()
    {
        var game = new TestGame();
        // LocalContext.IsMe compares a player's NetId with this value, so any player whose NetId
        // is not 2 is not local. The three slashes then stay as three cards.
        LocalContext.NetId = 2;
        Assert.Equal(3, game.Add("RED_SLASH", "RED_SLASH", "RED_SLASH").Deck.Length);
    }

    [Fact]
    public void ModInfo_AnotherModsManifestStaysAsItIs()
    {
        _ = new TestGame();
        var panel = new NModInfoContainer();
        panel.Fill(new Mod { manifest = new ModManifest { id = "Other", name = "Other Mod", description = "Its own." } });
        // A manifest whose id is not TripleCard keeps its own name and description.
        Assert.Equal(("Other Mod", "Its own."), (panel.Title, panel.Description));
    }
}
