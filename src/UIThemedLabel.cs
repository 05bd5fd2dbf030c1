/*
 * Applies a named style from the UITheme singleton to every UILabel on the same object, in edit
 * mode as well as in play. The label list is fetched again and the style reapplied on Start and on
 * each enable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIThemedLabel : MonoBehaviour 
{
    public string FontTheme;
    private UILabel[] _labels;

    private void Awake()
    {
        _labels = gameObject.GetComponents<UILabel>();
    }

    private void Start()
    {
        _labels = gameObject.GetComponents<UILabel>();
        SetFont();
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so the first activation applies the style twice.
    /// </summary>
    private void OnEnable()
    {
        _labels = gameObject.GetComponents<UILabel>();
        SetFont();
    }

    public void SetFont()
    {
        foreach (var label in _labels)
        {
            SetFont(label, FontTheme);
        }
    }

    /// <summary>
    /// Does nothing when no theme or no default style exists. A null or unknown name falls back to
    /// the theme default.
    /// </summary>
    public static void SetFont(UILabel label, string name)
    {
        UITheme.FontStyle retVal = null;

        if (UITheme.Instance == null)
        {
            return;
        }

        if (name != null)
        {
            retVal = UITheme.Instance.GetFont(name);
        }
        // Also reached when GetFont found no match, which has already logged an error.
        if (retVal == null)
        {
            retVal = UITheme.Instance.GetFontDefault();
        }
        if (retVal == null)
        {
            return;
        }

        label.bitmapFont = retVal.m_font;
        label.color = retVal.m_fontColor;

        // The distance is used on both axes, so 2 gives an offset of (2, 2); the else branch
        // clears any shadow left over from an earlier style.
        if (retVal.m_shadow == true)
        {
            label.effectStyle = UILabel.Effect.Shadow;
            label.effectColor = retVal.m_shadowColor;
            label.effectDistance = new Vector2(retVal.m_shadowDistance, retVal.m_shadowDistance);
        }
        else
            label.effectStyle = UILabel.Effect.None;
    }
}
