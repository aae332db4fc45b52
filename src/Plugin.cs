/*
 * Binds the mod's configuration, applies the assembly's Harmony patches, and then adds the
 * behaviour component, in that order. The patches and the behaviour read the static config entries
 * declared here, and those stay null until Load assigns them. If patching fails, only a warning is
 * logged and the component is still added.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace CombatIndicator;

[BepInPlugin(PluginGuid, "CombatIndicator", "1.1.0")]
public class Plugin : BasePlugin
{
    internal const string PluginGuid = "CombatIndicator";
    internal static Plugin Instance = null!;

    internal static ConfigEntry<bool> Enabled = null!;
    internal static ConfigEntry<bool> RedCrosshair = null!;
    internal static ConfigEntry<bool> ShowText = null!;
    internal static ConfigEntry<string> TextInCombat = null!;
    internal static ConfigEntry<string> TextOutOfCombat = null!;
    internal static ConfigEntry<float> TextAlpha = null!;
    internal static ConfigEntry<float> TextOffsetX = null!;
    internal static ConfigEntry<float> TextOffsetY = null!;
    internal static ConfigEntry<float> TextScale = null!;

    public override void Load()
    {
        Instance = this;

        // Binding must come before PatchAll and AddComponent, since the postfixes and Update
        // dereference these entries right away.
        Enabled = Config.Bind("1-General", "Enabled", true,
            "总开关。\nMaster switch.");
        RedCrosshair = Config.Bind("1-General", "RedCrosshair", false,
            "战斗中将准心染红（原版行为）。\nTint the circle crosshair red while in combat (original behaviour).");
        ShowText = Config.Bind("1-General", "ShowText", true,
            "在状态面板右侧显示战斗状态文字。\nShow the combat state text next to the player status panel.");

        TextInCombat = Config.Bind("2-Text", "InCombat", "InCombat",
            "战斗中的文字。\nText shown while in combat.");
        TextOutOfCombat = Config.Bind("2-Text", "OutOfCombat", "OutOfCombat",
            "非战斗时的文字。\nText shown while out of combat.");
        // The behaviour also clamps this value to 0–1 with Mathf.Clamp01 when it applies the
        // colour.
        TextAlpha = Config.Bind("2-Text", "Alpha", 0.1961f,
            new ConfigDescription(
                "文字不透明度。\nText opacity.",
                new AcceptableValueRange<float>(0.05f, 1f)));
        TextOffsetX = Config.Bind("2-Text", "OffsetX", 245f,
            "相对状态面板的横向位置（像素）。\nHorizontal offset from the status panel (px).");
        TextOffsetY = Config.Bind("2-Text", "OffsetY", 27.5f,
            "相对状态面板的纵向位置（像素）。\nVertical offset from the status panel (px).");
        // This 0.2–2 range is the same as the Mathf.Clamp the behaviour applies before setting
        // localScale, so both limits agree.
        TextScale = Config.Bind("2-Text", "Scale", 0.625f,
            new ConfigDescription(
                "文字缩放。\nText scale.",
                new AcceptableValueRange<float>(0.2f, 2f)));

        // On failure the indicator can still update through the behaviour's roughly two-second
        // Update pass, which reads DramaManager.CurrentStateEnum when no state has been recorded
        // yet.
        try
        {
            new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo("[CombatIndicator] Harmony patches applied.");
        }
        catch (Exception ex)
        {
            Log.LogWarning("[CombatIndicator] Harmony patch failed: " + ex.Message);
        }

        AddComponent<CombatIndicatorBehaviour>();
        Log.LogInfo("[CombatIndicator] v1.1.0 loaded (PreciseUI-safe build).");
    }
}
