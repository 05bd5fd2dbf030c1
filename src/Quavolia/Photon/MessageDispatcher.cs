/*
 * Keeps two ordered handler lists, one for responses and one for events, and passes each
 * PortMessage with its PhotonPeer to every handler in the matching list. While any handler is
 * running, a flag makes the register and unregister methods throw InvalidOperationException, so
 * neither list can change under the loop. The dispatch result tells the caller whether any handler
 * returned true.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Quavolia.Photon
{
    internal class MessageDispatcher
    {
        public delegate bool MessageHandler(PhotonPeer Peer, PortMessage Message);

        /// <summary>
        /// True while DispatchMessage is looping over a list, including dispatches nested inside a
        /// handler.
        /// </summary>
        private bool isInsideMessageHandlerDispatch;

        private readonly List<MessageHandler> responseHandlers = new List<MessageHandler>();

        private readonly List<MessageHandler> eventHandlers = new List<MessageHandler>();

        public void RegisterResponseHandler(MessageHandler Handler)
        {
            if (Handler == null)
            {
                throw new ArgumentNullException();
            }

            if (this.isInsideMessageHandlerDispatch)
            {
                throw new InvalidOperationException();    
            }

            // Delegates compare equal when they wrap the same method on the same target, so
            // registering one twice still calls it once per dispatch.
            if (this.responseHandlers.IndexOf(Handler) < 0)
            {
                this.responseHandlers.Add(Handler);
            }
        }


        public bool UnregisterResponseHandler(MessageHandler Handler)
        {
            if (Handler == null)
            {
                throw new ArgumentNullException();
            }

            if (this.isInsideMessageHandlerDispatch)
            {
                throw new InvalidOperationException();    
            }

            // False when the handler was not registered; the list is then unchanged.
            return this.responseHandlers.Remove(Handler);
        }



        public void RegisterEventHandler(MessageHandler Handler)
        {
            if (Handler == null)
            {
                throw new ArgumentNullException();
            }

            if (this.isInsideMessageHandlerDispatch)
            {
                throw new InvalidOperationException();    
            }

            if (this.eventHandlers.IndexOf(Handler) < 0)
            {
                this.eventHandlers.Add(Handler);
            }
        }


        public bool UnregisterEventHandler(MessageHandler Handler)
        {
            if (Handler == null)
            {
                throw new ArgumentNullException();
            }

            if (this.isInsideMessageHandlerDispatch)
            {
                throw new InvalidOperationException();    
            }

            return this.eventHandlers.Remove(Handler);
        }


        public bool DispatchResponseMessage(PhotonPeer Peer, PortMessage Message)
        {
            return DispatchMessage(Peer, Message, this.responseHandlers);
        }


        public bool DispatchEventMessage(PhotonPeer Peer, PortMessage Message)
        {
            return DispatchMessage(Peer, Message, this.eventHandlers);
        }


        private bool DispatchMessage(PhotonPeer Peer, PortMessage Message, List<MessageHandler> handlers)
        {
            bool AnyHandled = false;

            // Saved so that a dispatch started from inside a handler restores true, not false,
            // when it ends, keeping registration blocked until the outermost dispatch returns.
            bool lastIsInsideMessageHandlerDispatch = this.isInsideMessageHandlerDispatch;

            try
            {
                this.isInsideMessageHandlerDispatch = true;

                // Handlers run in registration order and |= does not stop at the first true, so
                // each handler sees the message. A handler that throws ends the loop, and the
                // exception propagates after finally restores the flag.
                for (int i = 0; i < handlers.Count; ++i)
                {
                    AnyHandled |= handlers[i].Invoke(Peer, Message);
                }
            }
            finally
            {
                this.isInsideMessageHandlerDispatch = lastIsInsideMessageHandlerDispatch;
            }

            return AnyHandled;
        }
    }
}
