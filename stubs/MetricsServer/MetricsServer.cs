// Stand-in for the metrics server: answers the Photon stand-in's datagrams on 127.0.0.1 port 5057,
// prints one line for each thing it does, answers NewsOfTheDay requests and pushes new news to the
// connected clients as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Quavolia.SotA.MetricsServer;

public class MetricsServer
{
    public const int Port = 5057;

    // PortMessage marks the end of the padding before its JSON and the start of the padding after it.
    private const byte SignalByte = 55;

    private readonly TextWriter _output;

    private readonly HashSet<IPEndPoint> _clients = new HashSet<IPEndPoint>();

    private string _news;

    private UdpClient _udp;

    private Thread _thread;

    public MetricsServer(string news, TextWriter output)
    {
        _news = news;
        _output = output;
    }

    public static void Main(string[] args)
    {
        MetricsServer server = new MetricsServer(args.Length > 0 ? args[0] : string.Empty, Console.Out);
        server.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            server.SetNews(line);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        _thread = new Thread(Run) { IsBackground = true };
        _thread.Start();
        _output.WriteLine("listening on 127.0.0.1:{0}, news: {1}", Port, _news);
    }

    public void Stop()
    {
        _udp.Close();
        _thread.Join();
    }

    /// <summary>The news from now on, pushed to each connected client as an event.</summary>
    public void SetNews(string news)
    {
        lock (_clients)
        {
            _news = news;
            foreach (IPEndPoint client in _clients)
                Send(client, NewsOfTheDay(Datagram.Event));
            _output.WriteLine("news pushed to {0} client(s): {1}", _clients.Count, news);
        }
    }

    private void Run()
    {
        try
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] data = _udp.Receive(ref from);
                if (data.Length == 0)
                    return; // closed by Stop
                lock (_clients)
                    Handle(from, Datagram.FromBytes(data, data.Length));
            }
        }
        catch (SocketException)
        {
            // Closed by Stop.
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void Handle(IPEndPoint from, Datagram datagram)
    {
        switch (datagram.Kind)
        {
            case Datagram.Connect:
                _clients.Add(from);
                Send(from, new Datagram { Kind = Datagram.Connected });
                _output.WriteLine("{0} connected to {1}", from, datagram.Parameters[0]);
                break;
            case Datagram.Disconnect:
                _clients.Remove(from);
                _output.WriteLine("{0} disconnected", from);
                break;
            case Datagram.Request:
                HandleRequest(from, (string)datagram.Parameters[0], (byte[])datagram.Parameters[2]);
                break;
        }
    }

    private void HandleRequest(IPEndPoint from, string opCode, byte[] data)
    {
        int first = Array.IndexOf(data, SignalByte);
        int last = Array.LastIndexOf(data, SignalByte);
        JSONPropertyBag parameters = new JSONPropertyBag(Encoding.UTF8.GetString(data, first + 1, last - first - 1));

        if (opCode == MetricsClientInterface_client.LogOpCode.ToString())
        {
            _output.WriteLine("[{0}] {1}", parameters.GetValueAsString("Type"), parameters.GetValueAsString("Message"));
        }
        else if (opCode == MetricsClientInterface_client.NewsOfTheDayOpCode.ToString())
        {
            Send(from, NewsOfTheDay(Datagram.Response));
            _output.WriteLine("news of the day sent to {0}", from);
        }
        else
        {
            Datagram error = Message(Datagram.Response, opCode, null);
            error.ReturnCode = 1;
            error.DebugMessage = "Unknown opcode " + opCode;
            Send(from, error);
            _output.WriteLine("{0}: unknown opcode {1}, error sent", from, opCode);
        }
    }

    private Datagram NewsOfTheDay(byte kind)
    {
        JSONPropertyBag parameters = new JSONPropertyBag();
        parameters.SetValue("Text", _news);
        return Message(kind, MetricsClientInterface_client.NewsOfTheDayOpCode.ToString(), parameters.ToString());
    }

    private static Datagram Message(byte kind, string opCode, string json)
    {
        return new Datagram { Kind = kind, Code = PortMessage.Code, Parameters = { { 0, opCode }, { 1, json } } };
    }

    private void Send(IPEndPoint to, Datagram datagram)
    {
        byte[] data = datagram.ToBytes();
        _udp.Send(data, data.Length, to);
    }
}
