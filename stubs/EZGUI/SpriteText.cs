// Stand-in for the EZ GUI plug-in: SpriteText, a text label whose size follows its text length.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    [SerializeField] private string text = "";
    public Color color = Color.white;
    public float characterSize = 1f;
    private bool hidden;

    public string Text { get { return text; } set { text = value ?? ""; } }

    // Centered local rect: width = Text.Length * characterSize * 0.5, height = characterSize.
    public Vector3 TopLeft { get { return new Vector3(-Width * 0.5f, characterSize * 0.5f, 0f); } }
    public Vector3 BottomRight { get { return new Vector3(Width * 0.5f, -characterSize * 0.5f, 0f); } }
    private float Width { get { return text.Length * characterSize * 0.5f; } }

    public void SetColor(Color c) { color = c; }
    public void Hide(bool tf) { hidden = tf; }
    public bool IsHidden() { return hidden; }
}
