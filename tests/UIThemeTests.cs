/*
 * Checks that a themed label copies font, colour and shadow from the theme entry named by
 * FontTheme onto every UILabel on its object, matching names regardless of case. An unknown or
 * missing name falls back to the default (here the Body entry) without shadow, and only the
 * unknown name logs an error. Outside play mode the theme still finds styles by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class UIThemeTests
{
    private readonly List<string> errors = new List<string>();

    private static UITheme.FontEntry Entry(string name, Color color, bool shadow)
    {
        UITheme.FontStyle style = new UITheme.FontStyle { m_font = new GameObject(name).AddComponent<UIFont>(), m_fontColor = color, m_shadow = shadow, m_shadowDistance = 1.5f };
        return new UITheme.FontEntry { m_name = name, m_style = style };
    }

    private UITheme.FontEntry[] MakeTheme()
    {
        GameObject themeObject = new GameObject("Theme");
        UITheme theme = themeObject.AddComponent<UITheme>();
        theme.m_fontEntries = new[] { Entry("Body", Color.white, false), Entry("Title", new Color(1f, 1f, 0f), true) };
        themeObject.SendMessage("Awake");
        // The callback is registered after Awake, so only errors raised by the labels are
        // collected.
        Application.RegisterLogCallbackThreaded((text, stack, type) => { if (type == LogType.Error) errors.Add(text); });
        return theme.m_fontEntries;
    }

    private static UILabel[] Label(string fontTheme)
    {
        GameObject labelObject = new GameObject("Label");
        UILabel[] labels = { labelObject.AddComponent<UILabel>(), labelObject.AddComponent<UILabel>() };
        // Only the first label starts with a shadow, so the assertions show the theme both adds a
        // shadow and removes one.
        labels[0].effectStyle = UILabel.Effect.Shadow;
        labelObject.AddComponent<UIThemedLabel>().FontTheme = fontTheme;
        // The messages go in the engine's startup order, so each label goes through the same calls
        // it would in play.
        foreach (string message in new[] { "Awake", "OnEnable", "Start" })
            labelObject.SendMessage(message);
        return labels;
    }

    [Fact]
    public void ThemedLabelGetsTheNamedStyleIgnoringCase()
    {
        UITheme.FontStyle title = MakeTheme()[1].m_style;

        foreach (UILabel label in Label("TITLE"))
        {
            Assert.Same(title.m_font, label.bitmapFont);
            Assert.Equal(new Color(1f, 1f, 0f), label.color);
            Assert.Equal(UILabel.Effect.Shadow, label.effectStyle);
            // Shadows are black and offset by m_shadowDistance on both axes.
            Assert.Equal(Color.black, label.effectColor);
            Assert.Equal(new Vector2(1.5f, 1.5f), label.effectDistance);
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void UnknownOrNoNameFallsBackToTheDefaultWithoutShadow()
    {
        UITheme.FontStyle body = MakeTheme()[0].m_style;

        foreach (UILabel label in new[] { Label("Headline")[0], Label(null)[0] })
        {
            Assert.Same(body.m_font, label.bitmapFont);
            Assert.Equal(UILabel.Effect.None, label.effectStyle);
        }
        // Two labels, each set at OnEnable and at Start.
        Assert.Equal(Enumerable.Repeat("Font Headline not found in theme.", 4), errors);
    }

    [Fact]
    public void EditModeScansTheEntries()
    {
        // The flag is global, so the finally block restores play mode for the tests that follow.
        Application.isPlaying = false;
        try
        {
            UITheme.FontStyle title = MakeTheme()[1].m_style;
            Assert.Same(title, UITheme.Instance.GetFont("title"));
            Assert.Null(UITheme.Instance.GetFont("Headline"));
        }
        finally
        {
            Application.isPlaying = true;
        }
    }
}
