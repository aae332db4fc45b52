using HarmonyLib;

namespace CombatIndicator;

/// <summary>
/// Assures the sibling text is parented to the player status panel so it
/// shares its visibility. Also re-validated every ~2s by the behaviour.
/// </summary>
[HarmonyPatch(typeof(PUI_LocalPlayerStatus))]
internal static class PUI_LocalPlayerStatus_Patches
{
    /// <summary>
    /// Attaches as soon as a status panel starts, without waiting for the 2s watchdog.
    /// </summary>
    [HarmonyPatch(nameof(PUI_LocalPlayerStatus.Start))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void Start_Postfix(PUI_LocalPlayerStatus __instance)
    {
        if (Plugin.Enabled.Value && Plugin.ShowText.Value)
            CombatIndicatorBehaviour.EnsureText(__instance);
    }

    /// <summary>
    /// UpdateBPM runs repeatedly. EnsureText returns early when already attached to this instance,
    /// so the repeated calls only reattach when the panel changed.
    /// </summary>
    [HarmonyPatch(nameof(PUI_LocalPlayerStatus.UpdateBPM))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void UpdateBPM_Postfix(PUI_LocalPlayerStatus __instance)
    {
        if (Plugin.Enabled.Value && Plugin.ShowText.Value)
            CombatIndicatorBehaviour.EnsureText(__instance);
    }
}
