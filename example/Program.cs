// The start: plays the engine's part for one scene. It builds the scene's objects, sends Awake,
// OnEnable and Start, then runs frames and feeds each line typed on standard input into the
// engine's log. The first argument names the label's font style.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal static class Program
{
    private static UITheme.FontEntry Style(string name, Color color, bool shadow)
    {
        UITheme.FontStyle style = new UITheme.FontStyle { m_font = new GameObject(name + " Font").AddComponent<UIFont>(), m_fontColor = color, m_shadow = shadow, m_shadowDistance = 1.5f };
        return new UITheme.FontEntry { m_name = name, m_style = style };
    }

    public static void Main(string[] args)
    {
        GameObject metrics = new GameObject("Metrics");
        NetworkLogging logging = metrics.AddComponent<NetworkLogging>();
        GameObject theme = new GameObject("Theme");
        theme.AddComponent<UITheme>().m_fontEntries = new[] { Style("Body", Color.white, false), Style("Title", new Color(1f, 0.92f, 0.016f), true) };
        GameObject labelObject = new GameObject("Label");
        UILabel label = labelObject.AddComponent<UILabel>();
        labelObject.AddComponent<UIThemedLabel>().FontTheme = args.Length > 0 ? args[0] : null;
        GameObject[] scene = { metrics, theme, labelObject };

        foreach (string message in new[] { "Awake", "OnEnable", "Start" })
            foreach (GameObject gameObject in scene)
                gameObject.SendMessage(message);
        Console.WriteLine("Label: font {0}, colour {1}, effect {2}, distance {3}", label.bitmapFont.name, label.color, label.effectStyle, label.effectDistance);

        logging.NewsOfTheDayChanged += (old, news) => Console.WriteLine("News of the day: '{0}' -> '{1}'", old, news);
        logging.LogSystemInfo();

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Enqueue(line); }) { IsBackground = true };
        reader.Start();

        // About 30 frames a second; when input ends, two more seconds let the queue drain.
        double stopAt = double.MaxValue;
        for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < stopAt; Thread.Sleep(33))
        {
            if (!reader.IsAlive && stopAt == double.MaxValue)
                stopAt = clock.Elapsed.TotalSeconds + 2;
            string typed;
            while (lines.TryDequeue(out typed))
                Debug.Log(typed);
            Time.timeSinceLevelLoad = (float)clock.Elapsed.TotalSeconds;
            foreach (GameObject gameObject in scene)
                gameObject.SendMessage("Update");
        }

        foreach (GameObject gameObject in scene)
            gameObject.SendMessage("OnDestroy");
    }
}
