using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Provides Unity inspector-based theming.
/// This script must be attached to at least one game object for themed fonts to be retrieved.
/// Font entries consist of a name and font style.
/// Default font is the first entry in the list.
/// </summary>
[ExecuteInEditMode]
public class UITheme : MonoBehaviour 
{
    [System.Serializable]
    public class FontStyle
    {
        public UIFont m_font;
        public Color m_fontColor = Color.white;
        public bool m_shadow;
        public float m_shadowDistance;
        public Color m_shadowColor = Color.black;
    }

    [System.Serializable]
    public class FontEntry
    {
        public string m_name;
        public FontStyle m_style;
    }

    public FontEntry[] m_fontEntries;

    /// <summary>
    /// Filled only while playing, in Awake. Keys are lower-cased so name lookups ignore case.
    /// </summary>
    private readonly Dictionary<string, FontStyle> m_fontLookup = new Dictionary<string, FontStyle>();

    /// <summary>
    /// Set in edit mode too, and the last UITheme to wake replaces any earlier one.
    /// </summary>
    static UITheme m_instance;
    public static UITheme Instance
    {
        get { return m_instance; }
    }

    protected void Awake()
    {
        m_instance = this;

        if (Application.isPlaying)
        {
            foreach (FontEntry entry in m_fontEntries)
            {
                // Add throws if two names differ only by case, and ToLower throws on a null name.
                m_fontLookup.Add(entry.m_name.ToLower(), entry.m_style);
            }
        }
    }

    public FontStyle GetFont(string nName)
    {
        string name = nName.ToLower();

        // The lookup is empty in edit mode, so the entry array is scanned on each call instead.
        if (Application.isPlaying)
        {
            if (m_fontLookup.ContainsKey(name))
            {
                return m_fontLookup[name];
            }
        }
        else
        {
            foreach (FontEntry entry in m_fontEntries)
            {
                if (entry.m_name.ToLower() == name)
                {
                    return entry.m_style;
                }
            }
        }

        // An unknown name logs an error and returns null rather than throwing.
        Debug.LogError(string.Format("Font {0} not found in theme.", nName));
        return null;
    }

    /// <summary>
    /// The first entry is the default. An empty list logs an error and returns null.
    /// </summary>
    public FontStyle GetFontDefault()
    {
        if (m_fontEntries.Length > 0)
        {
            return m_fontEntries[0].m_style;
        }

        Debug.LogError("No default font defined!");
        return null;
    }
}
