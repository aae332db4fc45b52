// Stand-in for the game's own types that src/ patches and reads, and the scene the game builds.
// Methods that Harmony patches are NoInlining, so that a patch is always seen.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

/// <summary>Out-of-combat states come before ExitCombat, combat states after it.</summary>
public enum DRAMA_State { Elevator, Exploration, Sneaking, ExitCombat, Encounter, Combat }

public static class DramaManager
{
    public static DRAMA_State CurrentStateEnum { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ChangeState(DRAMA_State state) => CurrentStateEnum = state;
}

public static class GuiManager
{
    public static PlayerGuiLayer? PlayerLayer { get; set; }
    public static CrosshairGuiLayer? CrosshairLayer { get; set; }
}

public class PlayerGuiLayer { public PUI_LocalPlayerStatus? m_playerStatus; }

public class CrosshairGuiLayer { public CircleCrosshair? m_circleCrosshair; }

public class CircleCrosshair
{
    public Color ownColor = Color.white;
    public Color color = Color.white;
    public void SetColor(Color c) => color = c;
    public void ResetColor() => color = ownColor;
}

public class PUI_LocalPlayerStatus : MonoBehaviour
{
    public TextMeshPro? m_healthText;

    public PUI_LocalPlayerStatus(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => m_healthText!.text = "100%";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateBPM() { }

    private void Update() => UpdateBPM();
}

/// <summary>The scene: a player layer with its status panel, and a crosshair layer.</summary>
public static class GameScene
{
    public static void Build()
    {
        GuiManager.PlayerLayer = new PlayerGuiLayer();
        GuiManager.CrosshairLayer = new CrosshairGuiLayer { m_circleCrosshair = new CircleCrosshair() };
        Reload();
    }

    /// <summary>Destroys the status panel, if any, and makes a new one, as a scene change does.</summary>
    public static void Reload()
    {
        var layer = GuiManager.PlayerLayer!;
        if (layer.m_playerStatus != null) UnityEngine.Object.Destroy(layer.m_playerStatus.gameObject);
        layer.m_playerStatus = NewStatus();
    }

    /// <summary>A status panel holding its health text as a child.</summary>
    public static PUI_LocalPlayerStatus NewStatus()
    {
        var status = new GameObject("PlayerStatus").AddComponent<PUI_LocalPlayerStatus>();
        status.m_healthText = new GameObject("HealthText").AddComponent<TextMeshPro>();
        status.m_healthText.transform.SetParent(status.transform, false);
        return status;
    }
}
