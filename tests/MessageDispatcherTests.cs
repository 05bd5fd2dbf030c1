/*
 * Checks the dispatcher's separate response and event handler lists. Dispatch calls the registered
 * handlers in order and returns true if any returns true, and registering the same delegate again
 * has no effect. Unregistering reports whether the handler was present, and changing either list
 * from inside a running dispatch throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Quavolia.Photon;
using Xunit;

public class MessageDispatcherTests
{
    private readonly PortMessage message = new PortMessage(5, null);

    [Fact]
    public void DispatchCallsEveryHandlerAndSaysWhetherAnyHandled()
    {
        MessageDispatcher dispatcher = new MessageDispatcher();
        List<string> calls = new List<string>();
        MessageDispatcher.MessageHandler declines = (peer, m) => { calls.Add("declines"); return false; };
        MessageDispatcher.MessageHandler handles = (peer, m) => { calls.Add("handles " + m.OpCode); return true; };
        dispatcher.RegisterResponseHandler(handles);
        dispatcher.RegisterResponseHandler(declines);
        dispatcher.RegisterResponseHandler(handles);
        dispatcher.RegisterEventHandler(declines);

        Assert.True(dispatcher.DispatchResponseMessage(null, message));
        // The handles delegate was registered twice but runs once, and declines still runs after
        // handles returned true.
        Assert.Equal(new[] { "handles 5", "declines" }, calls);
        Assert.False(dispatcher.DispatchEventMessage(null, message));

        Assert.True(dispatcher.UnregisterResponseHandler(handles));
        // The second removal returns false, so the duplicate registration was not kept as a second
        // entry.
        Assert.False(dispatcher.UnregisterResponseHandler(handles));
        Assert.True(dispatcher.UnregisterEventHandler(declines));
        Assert.False(dispatcher.DispatchResponseMessage(null, message));
        Assert.False(dispatcher.DispatchEventMessage(null, message));
    }

    [Fact]
    public void ChangesDuringADispatchThrow()
    {
        MessageDispatcher dispatcher = new MessageDispatcher();
        MessageDispatcher.MessageHandler other = (peer, m) => true;
        List<Action> changes = new List<Action>
        {
            () => dispatcher.RegisterResponseHandler(other),
            () => dispatcher.UnregisterResponseHandler(other),
            () => dispatcher.RegisterEventHandler(other),
            () => dispatcher.UnregisterEventHandler(other),
        };
        int thrown = 0;
        dispatcher.RegisterEventHandler((peer, m) =>
        {
            // Each of the four changes, touching both lists, must throw from inside the handler;
            // Record.Exception keeps the throws from ending the dispatch.
            foreach (Action change in changes)
                thrown += Record.Exception(change) is InvalidOperationException ? 1 : 0;
            return true;
        });

        Assert.True(dispatcher.DispatchEventMessage(null, message));
        Assert.Equal(4, thrown);
        // Once the dispatch finishes, the lists accept changes again.
        dispatcher.RegisterResponseHandler(other);
        Assert.True(dispatcher.DispatchResponseMessage(null, message));
    }
}
