using HarmonyLib;

namespace CombatIndicator;

/// <summary>
/// Single source of the drama state: DramaManager.ChangeState. Drives both the
/// sibling text and (optionally) the crosshair tint.
/// </summary>
[HarmonyPatch(typeof(DramaManager))]
internal static class DramaManager_Patches
{
    /// <summary>
    /// Forwards the new state as an int. The Enabled check and duplicate filtering happen in
    /// OnStateChanged.
    /// </summary>
    [HarmonyPatch(nameof(DramaManager.ChangeState))]
    [HarmonyPostfix]
    [HarmonyWrapSafe]
    private static void ChangeState_Postfix(DRAMA_State state)
        => CombatIndicatorBehaviour.OnStateChanged((int)state);
}
