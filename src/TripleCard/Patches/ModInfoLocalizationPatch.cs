/*
 * Before the mod-info container fills, this mod's manifest name and description are replaced with
 * Chinese or English text chosen from the current language.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Screens.ModdingScreen;

namespace TripleCard.Patches;

[HarmonyPatch(typeof(NModInfoContainer), nameof(NModInfoContainer.Fill))]
internal static class ModInfoLocalizationPatch
{
    private static void Prefix(Mod mod)
    {
        if (mod?.manifest?.id == ModEntry.ModId)
        {
            TripleCardLocalization.ApplyTo(mod.manifest);
        }
    }
}
