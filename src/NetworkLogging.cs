/*
 * Forwards the game's Unity log output to a metrics server over a Photon UDP peer and fetches a
 * news-of-the-day text from it. The log callback, which may run off the main thread, drops repeats
 * and hands messages to LogEvent, which queues them in a locked backlog. Update, on the main
 * thread, services the peer, reconnects when disconnected, and drains the backlog through
 * SendQueuedMessages. A connection error starts a back-off during which nothing is queued and the
 * backlog is cleared. Each successful connect requests the news text, and its response raises
 * NewsOfTheDayChanged when the text differs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Quavolia.SotA.MetricsServer;
using UnityEngine;

internal class NetworkLogging : MonoBehaviour, MetricsClientInterface_client.IOperationResponse, IPhotonPeerListener
{
    /// <summary>
    /// One queued entry: the message text and its Unity log type, which is sent as the type's name.
    /// </summary>
    private struct LogMessage
    {
        public string Condition;

        public LogType Type;
    }

    public const string kDefaultAddress = "metrics.example";

    /// <summary>
    /// Length in seconds of the back-off window after a connection error.
    /// </summary>
    private const float kReconnectTimeSec = 300f;

    /// <summary>
    /// Resolved IPv4 address, or the raw host name if resolution fails, with port 5057 appended;
    /// fixed at construction.
    /// </summary>
    private readonly string _serverAddress;

    private readonly PhotonPeer _peer;

    public string NewsOfTheDay
    {
        get;
        protected set;
    }

    private readonly MetricsClientInterface_client _metricsClientInterface;

    /// <summary>
    /// Written by the log callback thread and drained by Update, so every access takes
    /// _messageBacklogLocker.
    /// </summary>
    private readonly LinkedList<LogMessage> _messageBacklog = new LinkedList<LogMessage>();

    private readonly object _messageBacklogLocker = new object();

    private static Quavolia.Photon.ILogger _log = LogManager.GetCurrentClassLogger();

    public event Action<string, string> NewsOfTheDayChanged;

    /// <summary>
    /// Set while a log request is being sent, so log lines raised during that send are neither
    /// queued nor sent again.
    /// </summary>
    private bool _recursionGuard;

    /// <summary>
    /// Zero means no back-off; otherwise a timeSinceLevelLoad value marking the start of the
    /// back-off window.
    /// </summary>
    private float _receivedConnectionErrorTime;

    /// <summary>
    /// Last forwarded condition, used to drop consecutive identical log lines.
    /// </summary>
    private string _prevCondition;

    private string _prevDebugReturnMessage;

    public PhotonPeer Peer
    {
        get
        {
            return this._peer;
        }
    }

    /// <summary>
    /// ResolveHost runs a synchronous DNS lookup, so construction waits for it; the callback is
    /// registered only after the address is known.
    /// </summary>
    public NetworkLogging()
    {
        this._serverAddress = ResolveHost(kDefaultAddress) + ":5057";
        this._peer = new PhotonPeer(this, ConnectionProtocol.Udp);
        this._metricsClientInterface = new MetricsClientInterface_client(_log);
        this.NewsOfTheDay = string.Empty;
        Application.RegisterLogCallbackThreaded(LogCallbackThreaded);
    }

    /// <summary>
    /// Peer debug output is written to the Unity log only when it differs from the previous
    /// message, which keeps repeated connection chatter out of the backlog.
    /// </summary>
    void IPhotonPeerListener.DebugReturn(DebugLevel level, string message)
    {
        if (message != _prevDebugReturnMessage)
        {
            _prevDebugReturnMessage = message;

            _log.DebugFormat("NetworkLogging: " + message);
        }
    }

    void IPhotonPeerListener.OnEvent(EventData eventData)
    {
        PortMessage portMessage = new PortMessage(eventData);
        _log.DebugFormat( "\n---OnEvent: {0}, Parameters: {1}", portMessage.OpCode, portMessage.Parameters );
    }

    /// <summary>
    /// A nonzero return code is only warned about; successful responses go to the metrics
    /// interface, which dispatches by opcode and may call NewsOfTheDayResponse.
    /// </summary>
    void IPhotonPeerListener.OnOperationResponse(OperationResponse operationResponse)
    {
        PortMessage portMessage = new PortMessage(operationResponse);
        if (operationResponse.ReturnCode != 0)
        {
            string message = string.Format("Received error response \"{0}\" for message={1}", operationResponse.DebugMessage, portMessage);
            _log.Warn(message);
            return;
        }

        if (operationResponse.DebugMessage != null)
            _log.Debug("DEBUG Message: " + operationResponse.DebugMessage);

        if (!_metricsClientInterface.RcvOperationResponse(this, portMessage))
        {
            string message = "OnOperationResponse: UNKNOWN OpCode: " + portMessage.OpCode;
            _log.Warn(message);
        }
    }

    void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode)
    {
        switch (statusCode)
        {
            case StatusCode.Connect:
                {
                    // SendQueuedMessages also needs NewsOfTheDay to be non-null, and the
                    // constructor sets it to an empty string.
                    this._metricsClientInterface.Request_NewsOfTheDay(this._peer);
                    break;
                }
            case StatusCode.Disconnect:
            case StatusCode.EncryptionEstablished:
                break;
            case StatusCode.ExceptionOnConnect:
            case StatusCode.InternalReceiveException:
            case StatusCode.DisconnectByServer:
            case StatusCode.DisconnectByServerUserLimit:
            case StatusCode.DisconnectByServerLogic:
            case StatusCode.Exception:
                {
                    _log.Debug("NetworkLogging: OnStatusChanged:" + statusCode);
                    // The start is moved back by a random 0–60 s. Example: error at t=100 with a
                    // draw of 25 stores 75; Update clears it once time passes 375, so the back-off
                    // lasts 240–300 s.
                    this._receivedConnectionErrorTime = Time.timeSinceLevelLoad - UnityEngine.Random.Range(0f, 60f);
                    break;
                }
        }
    }

    /// <summary>
    /// The old text is kept so subscribers receive both old and new values; the event fires only
    /// when the text changes.
    /// </summary>
    void MetricsClientInterface_client.IOperationResponse.NewsOfTheDayResponse(JSONPropertyBag Data)
    {
        string newsOfTheDay = this.NewsOfTheDay;
        this.NewsOfTheDay = Data.GetValueAsString("Text");
        if (this.NewsOfTheDayChanged != null && newsOfTheDay != this.NewsOfTheDay)
        {
            this.NewsOfTheDayChanged(newsOfTheDay, this.NewsOfTheDay);
        }
    }

    /// <summary>
    /// Ignores everything while a send is in progress or a back-off is active.
    /// </summary>
    private void LogCallbackThreaded(string condition, string stackTrace, LogType type)
    {
        if (this._recursionGuard)
            return;

        if (this._receivedConnectionErrorTime == 0f)
        {
            // For exceptions, the stack trace is appended so the server receives it and the
            // duplicate check compares the combined text.
            if (stackTrace != null && type == LogType.Exception)
                condition += ' ' + stackTrace;

            // If the previous condition was the same as the last condition, ignore it. Spammage!
            if (condition == this._prevCondition)
            {
                return;
            }
            else
            {
                // These lines return before _prevCondition is updated, so they do not reset the
                // duplicate check.
                if (condition.StartsWith("Skipped rendering"))
                    return;

                this._prevCondition = condition;
                LogEvent(condition, type);
            }
        }
    }

    /// <summary>
    /// During a back-off, messages are not queued and the existing backlog is discarded, so nothing
    /// stale is sent after reconnecting.
    /// </summary>
    public void LogEvent(string message, LogType type)
    {
        if (this._receivedConnectionErrorTime == 0f)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // Example: a 10,000-character message becomes its first 8192 characters plus " ...",
            // 8196 in total.
            if (message.Length > 8192)
                message = message.Substring(0, 8192) + " ...";

            lock (this._messageBacklogLocker)
            {
                this._messageBacklog.AddLast(new LogMessage() { Condition = message, Type = type });
            }
        }
        else
        {
            lock (this._messageBacklogLocker)
            {
                this._messageBacklog.Clear();
            }
        }
    }

    /// <summary>
    /// The peer is serviced first so that status changes and responses are handled before the
    /// back-off is checked, a reconnect is tried and the backlog is drained.
    /// </summary>
    private void Update()
    {
        this._peer.Service();
        if (this._receivedConnectionErrorTime != 0f)
        {
            float time = Time.timeSinceLevelLoad;
            // Clears the back-off when the 300 s window has passed, or when the clock is below the
            // stored time, as after a level load resets timeSinceLevelLoad.
            if (time < this._receivedConnectionErrorTime || this._receivedConnectionErrorTime + NetworkLogging.kReconnectTimeSec < time)
            {
                this._receivedConnectionErrorTime = 0f;
            }
        }
        if (this._receivedConnectionErrorTime == 0f && this._peer.PeerState == PeerStateValue.Disconnected)
        {
            _peer.Connect(_serverAddress, "Metrics");
        }

        SendQueuedMessages();
        // Registering again each frame puts this handler back if another registration replaced it.
        Application.RegisterLogCallbackThreaded(LogCallbackThreaded);
    }

    protected void OnDestroy()
    {
        // The peer thread is stopped only if the peer is not already disconnected; clearing the
        // callback stops log lines from reaching a destroyed component.
        if ((this._peer != null) && (this._peer.PeerState != PeerStateValue.Disconnected))
            this._peer.StopThread();
        Application.RegisterLogCallbackThreaded(null);
    }

    private void SendLogMessage(string condition, LogType type)
    {
        if (this._recursionGuard)
            return;

        _recursionGuard = true;
        // The finally block resets the guard even if Request_Log throws, so later sends are not
        // blocked forever.
        try
        {
            _metricsClientInterface.Request_Log(_peer, type.ToString(), condition);
        }
        finally
        {
            _recursionGuard = false;
        }
    }

    private void SendQueuedMessages()
    {
        // Each node is removed while the lock is held but sent after it is released, so the log
        // thread can keep appending during sends.
        while ((this._peer.PeerState == PeerStateValue.Connected) && (this.NewsOfTheDay != null))
        {
            LinkedListNode<LogMessage> head;
            lock (this._messageBacklogLocker)
            {
                head = this._messageBacklog.First;
                if (head == null)
                    break;
                this._messageBacklog.Remove(head);
            }

            this.SendLogMessage(head.Value.Condition, head.Value.Type);
        }
    }

    /// <summary>
    /// Returns the first IPv4 address as text; if the lookup throws or finds none, the host string
    /// is returned unchanged for Connect to use.
    /// </summary>
    private static string ResolveHost(string hostString)
    {
        try
        {
            IPAddress[] hostAddresses = Dns.GetHostAddresses(hostString);
            foreach (IPAddress hostAddress in hostAddresses)
            {
                if ( (hostAddress != null) && (hostAddress.AddressFamily == AddressFamily.InterNetwork) )
                {
                    return hostAddress.ToString();
                }
            }
        }
        catch (System.Exception exception)
        {
            Debug.Log("Exception caught! " + exception.Source + " Message: " + exception.Message);
        }

        return hostString;
    }

    /// <summary>
    /// Builds one line of comma-separated name=value pairs, with string values quoted, and queues
    /// it through LogEvent like any other log line.
    /// </summary>
    public void LogSystemInfo()
    {
        StringBuilder sb = new StringBuilder(256);
        // The first placeholder is the separator: empty for the first field and ", " for each
        // field after it.
        string integerField = "{0}{1}={2}";
        string stringField = "{0}{1}=\"{2}\"";
        string insert = ", ";

        sb.Append("SystemInfo: ");
        sb.AppendFormat(stringField, String.Empty, "graphicsDeviceName", SystemInfo.graphicsDeviceName);
        sb.AppendFormat(integerField, insert, "graphicsMemorySize", SystemInfo.graphicsMemorySize);
        sb.AppendFormat(integerField, insert, "graphicsPixelFillRate", SystemInfo.graphicsPixelFillrate);
        sb.AppendFormat(integerField, insert, "npotSupport", SystemInfo.npotSupport);
        sb.AppendFormat(stringField, insert, "operatingSystem", SystemInfo.operatingSystem);
        sb.AppendFormat(integerField, insert, "processorCount", SystemInfo.processorCount);
        sb.AppendFormat(stringField, insert, "processorType", SystemInfo.processorType);
        sb.AppendFormat(integerField, insert, "renderTargetCount", SystemInfo.supportedRenderTargetCount);
        sb.AppendFormat(integerField, insert, "supports3DTextures", SystemInfo.supports3DTextures);
        sb.AppendFormat(integerField, insert, "supportsComputeShaders", SystemInfo.supportsComputeShaders);
        sb.AppendFormat(integerField, insert, "supportsImageEffects", SystemInfo.supportsImageEffects);
        sb.AppendFormat(integerField, insert, "supportsInstancing", SystemInfo.supportsInstancing);
        sb.AppendFormat(integerField, insert, "supportsRenderTextures", SystemInfo.supportsRenderTextures);
        sb.AppendFormat(integerField, insert, "supportsShadows", SystemInfo.supportsShadows);
        sb.AppendFormat(integerField, insert, "supportsStencil", SystemInfo.supportsStencil);
        sb.AppendFormat(integerField, insert, "supportsVertexPrograms", SystemInfo.supportsVertexPrograms);
        sb.AppendFormat(integerField, insert, "systemMemorySize", SystemInfo.systemMemorySize);
        LogEvent(sb.ToString(), LogType.Log);
    }
}
