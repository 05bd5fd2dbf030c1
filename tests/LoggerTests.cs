/*
 * Checks that the logger routes each level through the engine log callback: Debug as Log, Warn as
 * Warning, Error as Error, and an attached exception as a separate Exception entry whose stack
 * names the throwing method. Format calls honour a given culture, and disabled levels write
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Quavolia.Photon;
using UnityEngine;
using Xunit;

public class LoggerTests
{
    private readonly List<string> entries = new List<string>();

    public LoggerTests()
    {
        Application.RegisterLogCallbackThreaded((text, stack, type) => entries.Add(type + ": " + text + (type == LogType.Exception ? " @" + stack.Contains("Fail") : "")));
    }

    private static void Fail()
    {
        throw new InvalidOperationException("boom");
    }

    [Fact]
    public void LevelsAreWrittenThroughTheEngineLog()
    {
        Quavolia.Photon.ILogger log = LogManager.GetCurrentClassLogger();
        // The exception is thrown and caught rather than just constructed, so it carries a stack
        // trace through Fail.
        Exception exception = Record.Exception(Fail);

        log.Debug("hello");
        log.DebugFormat(CultureInfo.GetCultureInfo("de-DE"), "{0:F1}", 2.5);
        // A null message with an exception logs only the Exception entry, with no Log line.
        log.Debug(null, exception);
        log.Warn("careful");
        log.WarnFormat("{0} left", 3);
        log.Error("broken", exception);
        log.ErrorFormat("code {0}", 7);

        Assert.Equal(new[]
        {
            "Log: hello", "Log: 2,5", "Exception: InvalidOperationException: boom @True",
            "Warning: careful", "Warning: 3 left",
            "Error: broken", "Exception: InvalidOperationException: boom @True", "Error: code 7",
        }, entries);
    }

    [Fact]
    public void DisabledLevelWritesNothing()
    {
        UnityLogger log = new UnityLogger { IsDebugEnabled = false, IsWarnEnabled = false };

        log.Debug("hidden");
        log.DebugFormat("{0}", "hidden");
        log.Warn("hidden", new Exception());
        log.WarnFormat("{0}", "hidden");
        log.Error("shown");

        Assert.Equal(new[] { "Error: shown" }, entries);
    }
}
