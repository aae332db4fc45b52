// Stand-in for TextMeshPro: the text component that src/ clones and sets. It keeps the values
// and draws nothing.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { Left, Center, Right }

public class TextMeshPro : Component
{
    public string text { get; set; } = "";
    public Color color { get; set; } = Color.white;
    public TextAlignmentOptions alignment { get; set; }
    public float characterSpacing { get; set; }
    public bool enableWordWrapping { get; set; } = true;
    public bool enableAutoSizing { get; set; }
    public RectTransform rectTransform => (RectTransform)transform;
    public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { }
}
