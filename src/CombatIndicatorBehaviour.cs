using System;
using TMPro;
using UnityEngine;

namespace CombatIndicator;

/// <summary>
/// Shows the current combat state as a sibling TextMeshPro text parented to
/// the player status panel, positioned with tunable offsets, and optionally
/// tints the circle crosshair red while in combat. Reacts on
/// DramaManager.ChangeState and re-validates itself periodically.
/// </summary>
public class CombatIndicatorBehaviour : MonoBehaviour
{
    internal const string ChildName = "CombatIndicatorText";

    private static TextMeshPro? _text;
    /// <summary>The PUI_LocalPlayerStatus _text belongs to (root reference).</summary>
    private static PUI_LocalPlayerStatus? _owner;
    private static bool _crosshairTinted;

    /// <summary>
    /// int.MinValue means no state is known yet. Update resets to it on disable, so re-enabling
    /// applies the state again instead of being deduplicated.
    /// </summary>
    private static int _lastState = int.MinValue;
    private static float _nextAttach;
    private static float _nextWatch;

    internal static TextMeshPro? CurrentText => _text;

    public CombatIndicatorBehaviour(IntPtr ptr) : base(ptr) { }

    internal static void OnStateChanged(int state)
    {
        if (!Plugin.Enabled.Value) return;
        // Repeated ChangeState calls with the same state are ignored here. The watchdog in Update
        // still re-applies the state about every 2s.
        if (state == _lastState) return;
        _lastState = state;
        Apply(state);
    }

    private void Update()
    {
        if (!Plugin.Enabled.Value)
        {
            // Clear runs once per disable. The reset to the sentinel stops it from repeating on
            // every frame while disabled.
            if (_lastState != int.MinValue)
            {
                _lastState = int.MinValue;
                Clear();
            }
            return;
        }

        // ShowText turned off while the sibling text still exists: destroy it
        // immediately.
        if (!Plugin.ShowText.Value && IsAlive())
        {
            UnityEngine.Object.Destroy(_text!.gameObject);
            _text = null;
            _owner = null;
        }

        // Everything above runs every frame. Everything below runs at most once per 2s of unscaled
        // time, so it also keeps running while the game is paused.
        if (Time.unscaledTime < _nextWatch) return; // throttle: watchdog ticks ~2s
        _nextWatch = Time.unscaledTime + 2f;

        if (Plugin.ShowText.Value && !IsAlive() && Time.unscaledTime >= _nextAttach)
        {
            _nextAttach = Time.unscaledTime + 0.5f;
            var playerLayer = GuiManager.PlayerLayer;
            if (playerLayer != null) EnsureText(playerLayer.m_playerStatus);
        }

        // Keep text/crosshair in sync even if a DramaManager.ChangeState patch
        // was missed. Re-apply the last known state if available, else current.
        int state = _lastState != int.MinValue
            ? _lastState
            : (int)DramaManager.CurrentStateEnum;
        // Storing the polled state means a later ChangeState with the same value is skipped as a
        // duplicate.
        _lastState = state;
        Apply(state);
    }

    private void OnDestroy() => Clear();

    private static bool IsAlive() => _text != null && _text.gameObject != null;

    /// <summary>
    /// Every state ordered at or after ExitCombat counts as combat, ExitCombat included.
    /// </summary>
    private static bool InCombat(int state) => state >= (int)DRAMA_State.ExitCombat;

    private static void Apply(int state)
    {
        bool combat = InCombat(state);

        if (Plugin.RedCrosshair.Value) SetCrosshair(combat);

        if (Plugin.ShowText.Value)
        {
            var playerLayer = GuiManager.PlayerLayer;
            var status = playerLayer != null ? playerLayer.m_playerStatus : null;
            var t = EnsureText(status);
            if (t != null)
            {
                t.transform.localPosition = new Vector3(
                    Plugin.TextOffsetX.Value, Plugin.TextOffsetY.Value, 0f);
                // Matches the config range. For example, a hand-edited 5 becomes 2 and 0.1 becomes
                // 0.2.
                float s = Mathf.Clamp(Plugin.TextScale.Value, 0.2f, 2f);
                t.transform.localScale = new Vector3(s, s, s);

                var c = Color.white;
                // Only the alpha is configurable. The RGB stays white.
                c.a = Mathf.Clamp01(Plugin.TextAlpha.Value);
                t.color = c;

                t.text = combat ? Plugin.TextInCombat.Value : Plugin.TextOutOfCombat.Value;
            }
        }
    }

    private static void SetCrosshair(bool red)
    {
        var crosshairLayer = GuiManager.CrosshairLayer;
        if (crosshairLayer == null) return;
        var circle = crosshairLayer.m_circleCrosshair;
        if (circle == null) return;
        if (red) circle.SetColor(Color.red);
        else circle.ResetColor();
        // This records whether we tinted the crosshair, so Clear resets only a color this class
        // set.
        _crosshairTinted = red;
    }

    private static void Clear()
    {
        if (_text != null && _text.gameObject != null)
            UnityEngine.Object.Destroy(_text.gameObject);
        _text = null;
        _owner = null;
        if (_crosshairTinted)
        {
            _crosshairTinted = false;
            var crosshairLayer = GuiManager.CrosshairLayer;
            if (crosshairLayer != null && crosshairLayer.m_circleCrosshair != null)
                crosshairLayer.m_circleCrosshair.ResetColor();
        }
    }

    /// <summary>
    /// Creates the sibling text under the player status panel (so it inherits
    /// the status visibility) as a clone of the game's own health text.
    /// Re-validated whenever the status instance changes (scene/hub reload).
    /// </summary>
    internal static TextMeshPro? EnsureText(PUI_LocalPlayerStatus? status)
    {
        if (status == null) return null;
        if (IsAlive() && _owner == status) return _text;
        // The old text belonged to the replaced panel. It is dropped without being destroyed, and
        // a fresh one is found or created below.
        if (IsAlive() && _owner != status) _text = null; // instance replaced

        // Reattach an existing sibling after a scene change.
        var existing = FindChild(status.transform, ChildName);
        if (existing != null)
        {
            _text = existing.GetComponent<TextMeshPro>();
            _owner = status;
            return _text;
        }

        var source = status.m_healthText;
        if (source == null) return null;

        // Cloning the game's health text inherits its font, material and layer without setting
        // them here.
        var t = UnityEngine.Object.Instantiate(source);
        t.name = ChildName;
        // worldPositionStays false makes the offsets below relative to the status panel.
        t.transform.SetParent(status.transform, false);
        t.transform.localPosition = new Vector3(
            Plugin.TextOffsetX.Value, Plugin.TextOffsetY.Value, 0f);
        float s = Mathf.Clamp(Plugin.TextScale.Value, 0.2f, 2f);
        t.transform.localScale = new Vector3(s, s, s);

        // One line, right aligned, no wrap (no auto-resize caps)
        t.rectTransform.sizeDelta = new Vector2(300f, 25f);
        t.alignment = TextAlignmentOptions.Right;
        t.characterSpacing = -4.5f;
        t.enableWordWrapping = false;
        t.enableAutoSizing = false;

        var c = Color.white;
        c.a = Mathf.Clamp01(Plugin.TextAlpha.Value);
        t.color = c;

        t.text = InCombat((int)DramaManager.CurrentStateEnum)
            ? Plugin.TextInCombat.Value
            : Plugin.TextOutOfCombat.Value;

        // A failed mesh refresh must not keep the new text from being stored below. Otherwise the
        // next call would create a duplicate.
        try { t.ForceMeshUpdate(false, false); } catch { }

        _text = t;
        _owner = status;
        return _text;
    }

    /// <summary>
    /// This is a depth-first search of the whole subtree. It returns the first match or null.
    /// </summary>
    private static Transform? FindChild(Transform root, string name)
    {
        if (root == null) return null;
        var count = root.childCount;
        for (int i = 0; i < count; i++)
        {
            var child = root.GetChild(i);
            if (child == null) continue;
            if (child.name == name) return child;
            var nested = FindChild(child, name);
            if (nested != null) return nested;
        }
        return null;
    }
}
