/*
 * After any internal pile add, a deck add not made by the mod's own processing queues a triple
 * scan for the card's owner, preferring that card's entry.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Entities.Cards;

namespace TripleCard.Patches;

public static class CardPilePatch
{
    [HarmonyPatch(typeof(CardPile), nameof(CardPile.AddInternal))]
    private static class AddInternalPatch
    {
        private static void Postfix(CardPile __instance, MegaCrit.Sts2.Core.Models.CardModel card)
        {
            if (TripleCardManager.IsProcessing) return;
            if (__instance.Type != PileType.Deck) return;

            TripleCardManager.QueueCheck(card.Owner, card.Id.Entry);
        }
    }
}
