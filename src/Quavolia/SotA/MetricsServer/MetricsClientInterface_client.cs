/*
 * Builds the metrics operations' requests as PortMessages that carry an opcode and a JSON bag of
 * parameters, and sends them reliably on channel 0 of a PhotonPeer. Incoming responses are routed
 * by opcode to an IOperationResponse handler. Only NewsOfTheDay has a response here; Log is sent
 * and not answered on this side.
 */
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;

namespace Quavolia.SotA.MetricsServer
{
    /// <summary>
    /// The client side of the metrics server's operations: builds their requests and hands their
    /// responses to an IOperationResponse.
    /// </summary>
    internal class MetricsClientInterface_client
    {
        public const uint NewsOfTheDayOpCode = 1;

        public const uint LogOpCode = 2;

        public interface IOperationResponse
        {
            void NewsOfTheDayResponse(JSONPropertyBag Data);
        }

        private readonly ILogger _log;

        public MetricsClientInterface_client(ILogger log)
        {
            this._log = log;
        }

        public void Request_NewsOfTheDay(PhotonPeer Peer)
        {
            // NewsOfTheDay carries no parameters, so a null bag is passed.
            Send(Peer, new PortMessage(NewsOfTheDayOpCode, null));
        }

        public void Request_Log(PhotonPeer Peer, string type, string message)
        {
            JSONPropertyBag parameters = new JSONPropertyBag();
            parameters.SetValue("Type", type);
            parameters.SetValue("Message", message);
            Send(Peer, new PortMessage(LogOpCode, parameters));
        }

        /// <summary>
        /// Returns false for an opcode that has no response here.
        /// </summary>
        public bool RcvOperationResponse(IOperationResponse Handler, PortMessage Message)
        {
            // Log and any other opcode return false, which leaves the message to the caller.
            if (Message.OpCode != NewsOfTheDayOpCode)
                return false;

            Handler.NewsOfTheDayResponse(Message.Parameters);
            return true;
        }

        private void Send(PhotonPeer Peer, PortMessage Message)
        {
            // A request the peer refuses is logged as a warning and dropped; nothing retries it.
            if (!Peer.OpCustom(Message.CreateRequest(), true, 0, false))
                this._log.WarnFormat("Request not sent: {0}", Message);
        }
    }
}
