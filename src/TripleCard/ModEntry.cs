/*
 * Initialize applies every Harmony patch in this assembly, so adding a card to a deck queues a
 * background scan of its owner's deck. The scan groups eligible deck cards by entry id. Three
 * copies of one entry are removed and replaced by one fused copy, followed by a reward card of the
 * next rarity picked from the card database. IsProcessing is raised while the mod adds cards
 * itself, so those adds do not queue new scans. A per-player set keeps at most one scan running
 * per player. The manifest name and description are swapped to Chinese or English text when the
 * mod list shows this mod.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;
using MegaCrit.Sts2.Core.Runs;

namespace TripleCard;

[ModInitializer("Initialize")]
public static class ModEntry
{
    public const string ModId = "TripleCard";
    public static Logger Logger { get; } = new(ModId);

    public static void Initialize()
    {
        var harmony = new Harmony(ModId);
        // PatchAll scans this assembly for HarmonyPatch-attributed classes, which installs both
        // the pile-add postfix and the mod-info prefix.
        harmony.PatchAll(typeof(ModEntry).Assembly);
        Logger.Info("TripleCard loaded: three matching cards fuse into one Replay 1 card and grant a next-rarity reward.");
    }
}

internal static class TripleCardLocalization
{
    private const string EnglishName = "Triple Reward";
    private const string ChineseName = "三连奖励";
    private const string EnglishDescription =
        "When your deck gains three matching eligible cards, all three are consumed into one Replay 1 copy. The fused card is upgraded only if all three consumed copies were upgraded. A card reward from the next higher rarity is granted; if already highest rarity, a highest-rarity reward is granted instead.";
    private const string ChineseDescription =
        "当你的牌组获得三张相同的可融合卡牌时，它们会全部消耗并合成为一张 Replay 1 卡；只有三张都升级过时，合成卡才会继承升级，并获得一个高一级稀有度的卡牌奖励。如果已经是最高稀有度，则获得一个最高稀有度的卡牌奖励。";

    public static void ApplyTo(ModManifest manifest)
    {
        if (IsChineseLanguage())
        {
            manifest.name = ChineseName;
            manifest.description = ChineseDescription;
            return;
        }

        manifest.name = EnglishName;
        manifest.description = EnglishDescription;
    }

    /// <summary>
    /// Tries the game's own language setting first, then the UI culture, then the current culture;
    /// a Chinese match in any of them selects the Chinese text.
    /// </summary>
    private static bool IsChineseLanguage()
    {
        var language = LocManager.Instance?.Language;
        if (IsChineseCode(language)) return true;

        return IsChineseCode(CultureInfo.CurrentUICulture.Name)
            || IsChineseCode(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Matching is case-insensitive: "zh-CN", "ZHT" and "Simplified Chinese" all count as Chinese,
    /// while null, empty or blank input counts as not Chinese.
    /// </summary>
    private static bool IsChineseCode(string? language)
    {
        if (string.IsNullOrWhiteSpace(language)) return false;

        return language.StartsWith("zh", System.StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("zhs", System.StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("zht", System.StringComparison.OrdinalIgnoreCase)
            || language.Contains("chinese", System.StringComparison.OrdinalIgnoreCase);
    }
}

internal static class TripleCardManager
{
    /// <summary>
    /// Holds the NetIds whose scan is running. A failed Add rejects a second request for the same
    /// player until the finally block removes the id.
    /// </summary>
    private static readonly HashSet<ulong> ProcessingPlayers = new();

    /// <summary>
    /// True only while this class's own CardPileCmd calls run, so the deck-add postfix and
    /// QueueCheck ignore cards the mod adds itself.
    /// </summary>
    public static bool IsProcessing { get; private set; }

    /// <summary>
    /// Returns at once and runs the scan asynchronously. preferredEntry only affects the first
    /// search pass.
    /// </summary>
    public static void QueueCheck(Player player, string? preferredEntry = null)
    {
        if (player == null || IsProcessing) return;
        // When a network id is present, only the local player's deck is scanned; with no NetId
        // every player passes.
        if (LocalContext.NetId.HasValue && !LocalContext.IsMe(player)) return;
        if (!ProcessingPlayers.Add(player.NetId)) return;

        async Task ProcessPlayerDeckAsync()
        {
            try
            {
                // Yields first so the rest of the scan runs as a continuation after the patched
                // add has returned, not inside it.
                await Task.Yield();

                // Loops until no triple remains or a card model is missing, since one fusion or
                // its reward card can complete another triple.
                while (true)
                {
                    var triple = FindTriple(player, preferredEntry);
                    // Cleared so that later passes, which may find triples created by the fusion
                    // or the reward, fall back to ordering by key.
                    preferredEntry = null;

                    // FuseTripleAsync returns false only when the fused card cannot be created. A
                    // failed add still returns true, so the loop rescans the deck after the
                    // consumed cards are gone.
                    if (triple == null || !await FuseTripleAsync(player, triple)) break;
                }
            }
            catch (System.Exception ex)
            {
                ModEntry.Logger.Error($"TripleCard processing failed: {ex}");
            }
            finally
            {
                ProcessingPlayers.Remove(player.NetId);
            }
        }

        // Fire-and-forget; exceptions are caught and logged inside the local function.
        _ = ProcessPlayerDeckAsync();
    }

    /// <summary>
    /// Groups are ordered with the preferred entry first, then by key. For example, with four
    /// copies of entry A and three of entry B and preferred entry B, the B group is fused first.
    /// Returns null when the deck is missing or no entry has three eligible copies.
    /// </summary>
    private static TripleCandidate? FindTriple(Player player, string? preferredEntry)
    {
        var cards = player.Deck?.Cards;
        if (cards == null) return null;

        return cards
            .Where(IsEligibleForFusion)
            .GroupBy(c => c.Id.Entry)
            .Where(g => g.Count() >= 3)
            .OrderByDescending(g => preferredEntry != null && g.Key == preferredEntry)
            .ThenBy(g => g.Key)
            .Select(g =>
            {
                // Keeps the three copies with the highest replay count, breaking ties by the
                // highest upgrade level. With replay counts 0, 2, 0, 1, the copies with 2, 1 and
                // the first 0 are consumed, and the remaining copy stays in the deck.
                var consumed = g
                    .OrderByDescending(c => c.BaseReplayCount)
                    .ThenByDescending(c => c.CurrentUpgradeLevel)
                    .Take(3)
                    .ToList();

                if (consumed.Count < 3) return null;

                // Rarity and pool come from the first chosen copy. Replay is at least 1, so replay
                // counts 0,0,0 give 1 and 2,1,0 give 2. Upgrade is the minimum, so upgrade levels
                // 1,1,0 give 0.
                return new TripleCandidate
                {
                    Entry = g.Key,
                    SourceRarity = consumed[0].Rarity,
                    SourcePool = consumed[0].Pool,
                    ConsumedCards = consumed,
                    FusedReplayCount = System.Math.Max(1, consumed.Max(c => c.BaseReplayCount)),
                    FusedUpgradeLevel = consumed.Min(c => c.CurrentUpgradeLevel),
                };
            })
            .FirstOrDefault(g => g != null);
    }

    /// <summary>
    /// A card is eligible only if it is owned by a player, sits in the deck pile, is Common,
    /// Uncommon or Rare, is removable, and has a non-blank entry.
    /// </summary>
    private static bool IsEligibleForFusion(CardModel card)
    {
        if (card.Owner is not Player) return false;
        if (card.Pile?.Type != PileType.Deck) return false;
        if (card.Rarity is not (CardRarity.Common or CardRarity.Uncommon or CardRarity.Rare)) return false;
        if (!card.IsRemovable) return false;

        return !string.IsNullOrWhiteSpace(card.Id.Entry);
    }

    private static async Task<bool> FuseTripleAsync(Player player, TripleCandidate triple)
    {
        // Created before anything is removed, so a missing model leaves the deck unchanged and
        // ends the scan.
        var fusedCard = CreateRegisteredCard(triple.Entry, player);
        if (fusedCard == null) return false;

        fusedCard.BaseReplayCount = triple.FusedReplayCount;
        // Taking the maximum keeps any upgrade the newly created card already has when the
        // triple's minimum is lower.
        fusedCard.CurrentUpgradeLevel = System.Math.Max(fusedCard.CurrentUpgradeLevel, triple.FusedUpgradeLevel);

        // Raised before the removal and the add, so the AddInternal postfix skips the fused card's
        // add.
        IsProcessing = true;
        try
        {
            ModEntry.Logger.Info(
                $"Fusing three '{triple.Entry}' cards: consuming all copies and creating one Replay {fusedCard.BaseReplayCount}, upgrade {fusedCard.CurrentUpgradeLevel} card.");

            await CardPileCmd.RemoveFromDeck(triple.ConsumedCards);

            var addResult = await CardPileCmd.Add(fusedCard, PileType.Deck);
            if (!addResult.success)
            {
                ModEntry.Logger.Error($"CardPileCmd failed to add fused TripleCard result '{fusedCard.Id.Entry}'.");
                // The consumed cards are already gone at this point; no reward is given, and true
                // lets the outer loop rescan.
                return true;
            }

            try
            {
                // Deck listeners are notified of the removal, the addition and the content change.
                // A failure here is only logged, and the reward still follows.
                player.Deck?.InvokeCardRemoveFinished();
                player.Deck?.InvokeCardAddFinished();
                player.Deck?.InvokeContentsChanged();
                RunManager.Instance?.RewardSynchronizer?.SyncLocalObtainedCard(fusedCard);
            }
            catch (System.Exception refreshEx)
            {
                ModEntry.Logger.Error($"Failed to refresh deck after fusion: {refreshEx.Message}");
            }
        }
        finally
        {
            // Cleared before the reward, which raises and clears the flag itself around its own
            // add.
            IsProcessing = false;
        }

        await AwardNextRarityCardAsync(player, triple);
        return true;
    }

    private static async Task AwardNextRarityCardAsync(Player player, TripleCandidate triple)
    {
        // Any rarity outside Common, Uncommon and Rare fails IsEligibleRewardOption for every
        // card, so no options are found and no reward is granted.
        var rewardRarity = triple.SourceRarity.GetNextHighestRarity();
        var selected = PickRewardOption(triple, rewardRarity);
        if (selected == null)
        {
            ModEntry.Logger.Info($"No {rewardRarity} options found for '{triple.Entry}' fusion bonus.");
            return;
        }

        ModEntry.Logger.Info($"Awarding {rewardRarity} card '{selected.Id.Entry}' after fusing '{triple.Entry}'.");
        var rewardCard = CreateRegisteredCard(selected.Id.Entry, player);
        if (rewardCard == null) return;

        IsProcessing = true;
        try
        {
            var result = await CardPileCmd.Add(rewardCard, PileType.Deck);
            if (result.success)
            {
                player.Deck?.InvokeCardAddFinished();
                RunManager.Instance?.RewardSynchronizer?.SyncLocalObtainedCard(rewardCard);
                ModEntry.Logger.Info($"TripleCard awarded higher-rarity card '{rewardCard.Id.Entry}'.");
            }
            else
            {
                ModEntry.Logger.Error($"CardPileCmd failed to add TripleCard reward '{rewardCard.Id.Entry}'.");
            }
        }
        finally
        {
            IsProcessing = false;
        }
    }

    /// <summary>
    /// Prefers cards of the target rarity from the source pool, and searches all pools only when
    /// that pool has none. Sorting by ordinal entry makes the same fusion always yield the same
    /// reward card.
    /// </summary>
    private static CardModel? PickRewardOption(TripleCandidate triple, CardRarity rarity)
    {
        var sameRarityInPool = ModelDb.AllCards
            .Where(c => c.Rarity == rarity)
            .Where(c => c.Pool == triple.SourcePool)
            .Where(IsEligibleRewardOption)
            .ToList();

        var options = sameRarityInPool.Count > 0
            ? sameRarityInPool
            : ModelDb.AllCards
                .Where(c => c.Rarity == rarity)
                .Where(IsEligibleRewardOption)
                .ToList();

        if (options.Count == 0) return null;
        return options.OrderBy(c => c.Id.Entry, System.StringComparer.Ordinal).First();
    }

    /// <summary>
    /// A reward option must be shown in the card library, be generatable by modifiers, be Common,
    /// Uncommon or Rare, not be a Quest card, and have a non-blank entry.
    /// </summary>
    private static bool IsEligibleRewardOption(CardModel card)
    {
        if (!card.ShouldShowInCardLibrary || !card.CanBeGeneratedByModifiers) return false;
        if (card.Rarity is not (CardRarity.Common or CardRarity.Uncommon or CardRarity.Rare)) return false;
        if (card.Type == CardType.Quest) return false;
        return !string.IsNullOrWhiteSpace(card.Id.Entry);
    }

    /// <summary>
    /// Looks the entry up under the "CARD" category. When a RunState is available the run creates
    /// the card; otherwise a mutable copy of the canonical model is given the player as owner. A
    /// missing model or any exception is logged and yields null.
    /// </summary>
    private static CardModel? CreateRegisteredCard(string entry, Player player)
    {
        try
        {
            var modelId = new ModelId("CARD", entry);
            var canonical = ModelDb.GetByIdOrNull<CardModel>(modelId);
            if (canonical == null)
            {
                ModEntry.Logger.Error($"ModelDb has no card '{entry}'.");
                return null;
            }

            if (player.RunState is RunState runState)
            {
                return runState.CreateCard(canonical, player);
            }

            var fallback = canonical.ToMutable();
            fallback.Owner = player;
            return fallback;
        }
        catch (System.Exception ex)
        {
            ModEntry.Logger.Error($"Failed to create reward card '{entry}': {ex}");
            return null;
        }
    }

    /// <summary>
    /// Snapshot of one chosen group: the three cards to consume plus the values the fused card and
    /// the reward are derived from.
    /// </summary>
    private sealed class TripleCandidate
    {
        public required string Entry { get; init; }
        public required CardRarity SourceRarity { get; init; }
        public required CardPoolModel SourcePool { get; init; }
        public required IReadOnlyList<CardModel> ConsumedCards { get; init; }
        public required int FusedReplayCount { get; init; }
        public required int FusedUpgradeLevel { get; init; }
    }
}
