/*
 * xUnit tests that load the mod through TestGame and check its effects. Loading registers
 * "TripleCard" patches on CardPile.AddInternal and NModInfoContainer.Fill. Three matching commons
 * collapse to one card plus a reward. Cards absent from ModelDb are left alone without the queued
 * work hanging. The info panel's title follows LocManager's language.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using HarmonyLib;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;
using Xunit;

namespace TripleCard.Tests;

public class JobTests
{
    [Fact]
    public void Loading_PatchesDeckAdditionsAndInfoPanel()
    {
        _ = new TestGame();
        Assert.Contains(Harmony.GetPatchInfo(typeof(CardPile).GetMethod(nameof(CardPile.AddInternal)))!.Postfixes, p => p.owner == "TripleCard");
        Assert.Contains(Harmony.GetPatchInfo(typeof(NModInfoContainer).GetMethod(nameof(NModInfoContainer.Fill)))!.Prefixes, p => p.owner == "TripleCard");
    }

    [Fact]
    public void Fusion_ThreeCommonsBecomeOneReplayCopy()
    {
        var deck = new TestGame().Add("RED_SLASH", "RED_SLASH", "RED_SLASH").Deck;
        // Assert.Single with a predicate fails on zero or several RED_SLASH entries, so it checks
        // that the three became one card with replay 1.
        Assert.Equal("RED_SLASH r1 u0", Assert.Single(deck, d => d.StartsWith("RED_SLASH")));
    }

    [Fact]
    public void Fusion_MissingCardLeavesDeckUnchangedAndScanEnds()
    {
        var game = new TestGame();
        var pool = new CardPoolModel();
        for (var i = 0; i < 3; i++)
        {
            // GHOST cards are built directly with an owner rather than taken from ModelDb, so no
            // canonical card exists for them; the stub's Add completes synchronously, so its task
            // is not awaited.
            CardPileCmd.Add(new CardModel("GHOST", CardRarity.Common, pool, CardType.Skill) { Owner = game.Player }, PileType.Deck);
        }
        // Blocks on purpose: an await here would resume on the MainLoop that this thread drains.
#pragma warning disable xUnit1031
        Assert.True(Task.Run(game.Loop.RunUntilIdle).Wait(5000), "the scan never ended");
#pragma warning restore xUnit1031
        // All three copies stay with replay 0, showing no fusion took place.
        Assert.Equal(["GHOST r0 u0", "GHOST r0 u0", "GHOST r0 u0"], game.Deck);
    }

    [Fact]
    public void Reward_FusionAddsUncommonOfSamePool()
    {
        var deck = new TestGame().Add("RED_SLASH", "RED_SLASH", "RED_SLASH").Deck;
        // The reward is the last card in the deck; RED_QUEST is also a red Uncommon, yet RED_FURY
        // is expected.
        Assert.Equal("RED_FURY r0 u0", deck.Last());
    }

    [Theory]
    [InlineData("zhs", "三连奖励")]
    [InlineData("eng", "Triple Reward")]
    public void ModInfo_ShowsNameInGameLanguage(string language, string title)
    {
        // Fixing both cultures to invariant keeps the machine's own settings out of the result, so
        // only LocManager.Language differs between the two cases.
        CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _ = new TestGame();
        // This is set after TestGame is built, so this language is the one in effect when Fill
        // runs.
        LocManager.Instance = new LocManager { Language = language };
        var panel = new NModInfoContainer();
        // The manifest's id is TripleCard and its name is "x", so the expected title comes from
        // the patch and not from the manifest.
        panel.Fill(new Mod { manifest = new ModManifest { id = "TripleCard", name = "x", description = "x" } });
        Assert.Equal(title, panel.Title);
    }
}
