// Stand-in for the Photon client library (ExitGames.Client.Photon): only the members the project
// calls. PhotonPeer talks UDP in the datagram layout of Datagram.cs; Service() reads what has arrived
// and calls the listener on the calling thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ExitGames.Client.Photon
{
    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnEvent(EventData eventData);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
    }

    public enum ConnectionProtocol
    {
        Udp
    }

    public enum DebugLevel
    {
        Error,
        Info
    }

    public enum StatusCode
    {
        Connect,
        Disconnect,
        EncryptionEstablished,
        Exception,
        ExceptionOnConnect,
        InternalReceiveException,
        DisconnectByServer,
        DisconnectByServerUserLimit,
        DisconnectByServerLogic
    }

    public enum PeerStateValue
    {
        Disconnected,
        Connecting,
        Connected
    }

    public class OperationRequest
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters;
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters;
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;
    }

    public class PhotonPeer
    {
        private readonly IPhotonPeerListener _listener;

        private readonly byte[] _buffer = new byte[65536];

        private Socket _socket;

        public PeerStateValue PeerState { get; private set; }

        /// <summary>
        /// The protocol argument is ignored and the stub always uses UDP. In Photon, it picks the
        /// transport, such as TCP or WebSocket.
        /// </summary>
        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocol)
        {
            _listener = listener;
        }

        /// <summary>
        /// Resolves "host:port", sends the connect datagram and goes Connecting; the answer arrives
        /// through Service().
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            PeerState = PeerStateValue.Connecting;
            try
            {
                int colon = serverAddress.LastIndexOf(':');
                IPAddress address = Dns.GetHostAddresses(serverAddress.Substring(0, colon)).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { Blocking = false };
                _socket.Connect(address, int.Parse(serverAddress.Substring(colon + 1)));
            }
            catch (Exception exception)
            {
                Fail(exception.Message);
                return false;
            }
            return Send(new Datagram { Kind = Datagram.Connect, Parameters = { { 0, applicationName } } });
        }

        /// <summary>
        /// This stub only receives here. Photon's Service also sends the queued outgoing commands
        /// and acknowledgements, which this stub never needs because Connect and OpCustom send at
        /// once.
        /// </summary>
        public void Service()
        {
            while (_socket != null)
            {
                SocketError error;
                int length = _socket.Receive(_buffer, 0, _buffer.Length, SocketFlags.None, out error);
                if (error == SocketError.WouldBlock)
                    return;
                if (error != SocketError.Success)
                {
                    Fail(error.ToString());
                    return;
                }
                Receive(Datagram.FromBytes(_buffer, length));
            }
        }

        /// <summary>Sends the request while connected; returns whether it went.</summary>
        public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
        {
            // sendReliable, channelId and encrypt are ignored, and the datagram leaves immediately
            // over plain UDP. Photon queues the operation for the next Service or
            // SendOutgoingCommands call and honours reliability, channel and encryption.
            return PeerState == PeerStateValue.Connected
                && Send(new Datagram { Kind = Datagram.Request, Code = operationRequest.OperationCode, Parameters = operationRequest.Parameters });
        }

        public void StopThread()
        {
            if (PeerState == PeerStateValue.Connected)
                _socket.Send(new Datagram { Kind = Datagram.Disconnect }.ToBytes(), SocketFlags.None, out _);
            Close();
        }

        private void Receive(Datagram datagram)
        {
            switch (datagram.Kind)
            {
                case Datagram.Connected:
                    PeerState = PeerStateValue.Connected;
                    _listener.OnStatusChanged(StatusCode.Connect);
                    break;
                case Datagram.Response:
                    _listener.OnOperationResponse(new OperationResponse { OperationCode = datagram.Code, ReturnCode = datagram.ReturnCode, DebugMessage = datagram.DebugMessage, Parameters = datagram.Parameters });
                    break;
                case Datagram.Event:
                    _listener.OnEvent(new EventData { Code = datagram.Code, Parameters = datagram.Parameters });
                    break;
                case Datagram.Disconnect:
                    Close();
                    _listener.OnStatusChanged(StatusCode.DisconnectByServer);
                    break;
            }
        }

        private bool Send(Datagram datagram)
        {
            SocketError error;
            _socket.Send(datagram.ToBytes(), SocketFlags.None, out error);
            if (error == SocketError.Success)
                return true;
            Fail(error.ToString());
            return false;
        }

        /// <summary>A refused or failed socket: ExceptionOnConnect while connecting, InternalReceiveException after.</summary>
        private void Fail(string reason)
        {
            StatusCode statusCode = PeerState == PeerStateValue.Connecting ? StatusCode.ExceptionOnConnect : StatusCode.InternalReceiveException;
            Close();
            _listener.DebugReturn(DebugLevel.Error, reason);
            _listener.OnStatusChanged(statusCode);
        }

        private void Close()
        {
            if (_socket != null)
                _socket.Close();
            _socket = null;
            PeerState = PeerStateValue.Disconnected;
        }
    }
}
