// Stand-in for NGUI's UIFont and UILabel: the fields the project's themed labels set, and no drawing.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
    public enum Effect
    {
        None,
        Shadow
    }

    public UIFont bitmapFont;
    public Color color = Color.white;
    public Effect effectStyle;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = new Vector2(1f, 1f);
}
