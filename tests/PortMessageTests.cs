/*
 * Checks how PortMessage maps to and from transport messages. A request carries the opcode as text
 * in parameter 0 and the JSON bytes in parameter 2, and responses and events are rebuilt from
 * opcode text and JSON. Bad input throws, and an oversized request fails without blocking the next
 * one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Xunit;

public class PortMessageTests
{
    private const byte SignalByte = 55;

    /// <summary>
    /// The JSON sits between the first and last bytes equal to SignalByte, with 23 to 62 bytes
    /// before it and 23 to 62 after; the helper checks those bounds and decodes what lies between.
    /// </summary>
    private static string Payload(OperationRequest request)
    {
        byte[] data = (byte[])request.Parameters[2];
        int first = Array.IndexOf(data, SignalByte);
        int last = Array.LastIndexOf(data, SignalByte);
        Assert.InRange(first, 23, 62);
        Assert.InRange(data.Length - last, 24, 63);
        return Encoding.UTF8.GetString(data, first + 1, last - first - 1);
    }

    [Fact]
    public void RequestCarriesOpcodeAndJsonAndResponsesAndEventsReadBack()
    {
        JSONPropertyBag parameters = new JSONPropertyBag();
        // The digit 7 is byte 55 in UTF-8, so this text shows that signal-valued bytes inside the
        // JSON don't cut the payload short.
        parameters.SetValue("Text", "77 ways, 7 days");
        OperationRequest request = new PortMessage(77, parameters).CreateRequest();

        // The request uses the fixed PortMessage.Code; the message's own opcode travels as decimal
        // text.
        Assert.Equal(PortMessage.Code, request.OperationCode);
        Assert.Equal("77", request.Parameters[0]);
        string json = Payload(request);
        Assert.Equal("{\"Text\":\"77 ways, 7 days\"}", json);

        PortMessage response = new PortMessage(new OperationResponse { Parameters = new Dictionary<byte, object> { { 0, "77" }, { 1, json } } });
        PortMessage eventMessage = new PortMessage(new EventData { Parameters = new Dictionary<byte, object> { { 0, "78" }, { 1, null } } });
        Assert.Equal(77u, response.OpCode);
        Assert.Equal("77 ways, 7 days", response.Parameters.GetValueAsString("Text"));
        Assert.Equal(78u, eventMessage.OpCode);
        Assert.Null(eventMessage.Parameters.GetValueAsString("Text"));
    }

    [Fact]
    public void WrongCodeMissingOpcodeAndNullInputThrow()
    {
        Dictionary<byte, object> noOpcode = new Dictionary<byte, object> { { 0, null }, { 1, "{}" } };
        Assert.Throws<ArgumentNullException>(() => new PortMessage((OperationResponse)null));
        Assert.Throws<ArgumentNullException>(() => new PortMessage((EventData)null));
        // Code 3 is rejected with ArgumentException, while the default code passes that check and
        // fails only on the null opcode text.
        Assert.Throws<ArgumentException>(() => new PortMessage(new OperationResponse { OperationCode = 3, Parameters = noOpcode }));
        Assert.Throws<ArgumentException>(() => new PortMessage(new EventData { Code = 3, Parameters = noOpcode }));
        Assert.Throws<InvalidOperationException>(() => new PortMessage(new OperationResponse { Parameters = noOpcode }));
        Assert.Throws<InvalidOperationException>(() => new PortMessage(new EventData { Parameters = noOpcode }));
    }

    [Fact]
    public void ParametersTooLargeThrowAndLeaveTheBufferFree()
    {
        JSONPropertyBag parameters = new JSONPropertyBag();
        parameters.SetValue("Text", new string('x', PortMessage.MaxMessageSize));

        Exception exception = Assert.Throws<Exception>(() => new PortMessage(1, parameters).CreateRequest());
        Assert.Equal("Failed to serialize parameters", exception.Message);
        // A request right after the failure still serializes, so the failure left the buffer
        // usable.
        Assert.Equal("{}", Payload(new PortMessage(1, null).CreateRequest()));
    }
}
