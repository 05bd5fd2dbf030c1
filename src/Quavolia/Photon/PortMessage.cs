/*
 * Carries a message as a numeric OpCode plus a JSONPropertyBag of parameters. It is built either
 * locally for sending or from a Photon OperationResponse or EventData with code 0, whose key 0
 * holds the OpCode as decimal text and key 1 holds the parameters as a string. CreateRequest works
 * the other way. It serializes the parameters into one static char buffer shared by all instances,
 * then CreateByteArrayData wraps the UTF-8 bytes in random padding with marker bytes, and the
 * result goes under key 2 of an OperationRequest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quavolia.Common.Network;
using ExitGames.Client.Photon;
using System.Threading;

namespace Quavolia.Photon
{
    internal class PortMessage
    {
        public const byte Code = 0;

        /// <summary>
        /// Also the length of CharBuffer, which receives the serialized parameters of each outgoing
        /// message.
        /// </summary>
        public const int MaxMessageSize = 32767;

        private const byte OpCodeByteCode = 0;

        private const byte ParametersByteCode = 1;

        private const int MaxObfuscatePrefixLength = 64;

        private const int MaxObfuscateSuffixLength = 64;

        private const int MinObfuscateLength = 24;

        /// <summary>
        /// Written just before and just after the payload. Padding bytes that land on this value
        /// are bumped by one, so within the padding it appears only at those two edges.
        /// </summary>
        private const byte ObfuscateSignalByte = 55;

        private const byte ObfuscatedParametersByteCode = 2;

        private static JSONPropertyBag EmptyPropertyBag = new JSONPropertyBag();

        public readonly uint OpCode;

        public readonly JSONPropertyBag Parameters;

        private static Random Rnd = new Random();

        private static char[] CharBuffer = new char[MaxMessageSize];

        /// <summary>
        /// 0 when free, 1 while a CreateRequest call holds CharBuffer.
        /// </summary>
        private static int CharBufferInUse = 0;


		// Note, order of these offsets matters
		// never skip any, only add/remove from end
        private static byte[] ObfuscateOffsetBytes = new byte[]
		{
            0x00, // byte 0
            0x00, // byte 1
            0x00, // byte 2
            0x00, // byte 3
            0x00, // byte 4
            0x00, // byte 5
            0x00, // byte 6
            0x00, // byte 7
            0x00, // byte 8
            0x00, // byte 9
            0x00, // byte 10
            0x00, // byte 11
            0x00, // byte 12
            0x00, // byte 13
            0x00, // byte 14
            0x00, // byte 15
            0x00, // byte 16
            0x00, // byte 17
            0x00, // byte 18
            0x00  // byte 19
		};


        /// <summary>
        /// Create an outgoing PortMessage
        /// </summary>
        /// <param name="OpCode">The OpCode for the message</param>
        /// <param name="Parameters">The (optional) parameters for the message</param>
        public PortMessage(uint OpCode, JSONPropertyBag Parameters)
        {
            this.OpCode     = OpCode;
            // Substitutes the shared empty bag, so Parameters is not null even when null is
            // passed.
            this.Parameters = Parameters ?? EmptyPropertyBag;
        }


        /// <summary>
        /// Create a PortMessage from an incoming response
        /// </summary>
        /// <param name="OpResponse">The OperationResponse to reconstitute from</param>
        /// <exception cref="System.ArgumentNullException">OpResponse is null</exception>
        /// <exception cref="System.ArgumentException">OpResponse is not a valid Port message response</exception> 
        /// <exception cref="System.InvalidOperationException">OpResponse missing necessary fields or contains unexpected values</exception>
        public PortMessage(OperationResponse OpResponse)
        {
            if (OpResponse == null)
            {
                throw new ArgumentNullException("OpResponse");
            }

            // Other codes are rejected before any parameter is read.
            if (OpResponse.OperationCode != PortMessage.Code)
            {
                throw new ArgumentException(string.Format("Unexpected Code '{0}'", OpResponse.OperationCode), "OpResponse");
            }

            string OpCodeStr = OpResponse.Parameters[PortMessage.OpCodeByteCode] as string;
            if (OpCodeStr == null)
            {
                throw new InvalidOperationException(string.Format("OperationResponse is missing the expected string value at [{0}]", PortMessage.OpCodeByteCode));
            }

            // Throws FormatException or OverflowException unless the text is a decimal that fits
            // in 32 unsigned bits; "42" gives 42, while "-1" fails.
            this.OpCode = uint.Parse(OpCodeStr);

            // A value that is not a string becomes null through as, and that null is passed to the
            // JSONPropertyBag constructor as is.
            string ParametersData = OpResponse.Parameters[PortMessage.ParametersByteCode] as string;

            this.Parameters = new JSONPropertyBag(ParametersData);
        }


        /// <summary>
        /// Create a PortMessage from an incoming event
        /// </summary>
        /// <param name="EventData">The EventData to reconstitute from</param>
        /// <exception cref="System.ArgumentNullException">EventData is null</exception>
        /// <exception cref="System.ArgumentException">EventData is not a valid Port message response</exception> 
        /// <exception cref="System.InvalidOperationException">EventData missing necessary fields or contains unexpected values</exception>
        public PortMessage(EventData EventData)
        {
            if (EventData == null)
            {
                throw new ArgumentNullException("EventData");
            }

            if (EventData.Code != PortMessage.Code)
            {
                throw new ArgumentException(string.Format("Unexpected Code '{0}'", EventData.Code), "EventData");
            }

            string OpCodeStr = EventData.Parameters[PortMessage.OpCodeByteCode] as string;
            if (OpCodeStr == null)
            {
                throw new InvalidOperationException(string.Format("EventData is missing the expected string value at [{0}]", PortMessage.OpCodeByteCode));
            }

            this.OpCode = uint.Parse(OpCodeStr);

            string ParametersData = EventData.Parameters[PortMessage.ParametersByteCode] as string;

            this.Parameters = new JSONPropertyBag(ParametersData);
        }


        public OperationRequest CreateRequest()
        {
            // Exchange sets the flag and returns its old value. A second call made while the
            // buffer is held, whether from another thread or re-entrantly, therefore throws
            // instead of overwriting the first call's text.
            if (Interlocked.Exchange(ref CharBufferInUse, 1) != 0)
            {
                throw new InvalidOperationException("CharBufferInUse? Multithreaded access?");
            }

            try
            {
                int ParametersDataLength;
                // ParametersDataLength reports how many chars of CharBuffer hold the text; only
                // that many are encoded below.
                if (!this.Parameters.Serialize(CharBuffer, out ParametersDataLength))
                {
                    throw new Exception("Failed to serialize parameters");
                }

                byte[] PortMessageData = CreateByteArrayData(CharBuffer, ParametersDataLength);

                // Parameters go under key 2 as bytes, not under key 1 as a string as on incoming
                // messages; the OpCode keeps its decimal-text form at key 0.
                Dictionary<byte, object> Parameters = new Dictionary<byte, object>
                {
                    { PortMessage.OpCodeByteCode, this.OpCode.ToString() },
                    { PortMessage.ObfuscatedParametersByteCode, PortMessageData }
                };

                OperationRequest opRequest = new OperationRequest
                {
                    Parameters = Parameters
                };
                return opRequest;
            }
            finally
            {
                // Released in finally, so a serialization failure does not leave every later call
                // throwing.
                CharBufferInUse = 0;
            }
        }


        public override string ToString()
        {
            return string.Format("OpCode: {0}, Parameters: {1}", this.OpCode, this.Parameters);
        }


        /// <summary>
        /// Lays out [random prefix][UTF-8 payload][random suffix], adds the offset table byte by
        /// byte, and places the signal byte at both payload edges. For example, a prefix of 30, a
        /// 10-byte payload and a suffix of 40 give 80 bytes. Index 29 becomes the signal, indexes
        /// 30 to 39 hold the payload plus offsets, index 40 becomes the signal, and indexes 0 to 28
        /// and 41 to 79 are padding.
        /// </summary>
        private static byte[] CreateByteArrayData(char[] SerializedData, int length)
        {
            // Next excludes its upper bound, so each padding length is 24 to 63 bytes.
            int ObfuscatePrefixLen = Rnd.Next(MinObfuscateLength, MaxObfuscatePrefixLength);
            int ObfuscateSuffixLen = Rnd.Next(MinObfuscateLength, MaxObfuscateSuffixLength);
            int SerializedDataLen  = Encoding.UTF8.GetByteCount(SerializedData, 0, length);

            byte[] data = new byte[ObfuscatePrefixLen + ObfuscateSuffixLen + SerializedDataLen];
            Encoding.UTF8.GetBytes(SerializedData, 0, length, data, ObfuscatePrefixLen);

            for (int i = 0; i < ObfuscatePrefixLen; i++)
            {
                data[i] = (byte)Rnd.Next(128);
            }
            for (int i = ObfuscatePrefixLen + SerializedDataLen; i < data.Length; i++)
            {
                data[i] = (byte)Rnd.Next(128);
            }

            int di = 0;
            for (int si = 0; si < data.Length; si++)
            {
                // Wraps to the table's start, so the table repeats across the whole array, padding
                // included; byte += wraps modulo 256.
                if (di >= PortMessage.ObfuscateOffsetBytes.Length)
                {
                    di = 0;
                }

                data[si] += PortMessage.ObfuscateOffsetBytes[di];

                if (si < ObfuscatePrefixLen)
                {
                    if (data[si] == PortMessage.ObfuscateSignalByte)
                    {
                        data[si] += 1;
                    }
                }
                else if (si == ObfuscatePrefixLen)
                {
                    // Reached at the first payload byte, this overwrites the last prefix byte,
                    // discarding the offset and bump it got on the previous pass.
                    data[si - 1] = PortMessage.ObfuscateSignalByte;
                }
                else if (si == ObfuscatePrefixLen + SerializedDataLen)
                {
                    // The first suffix byte becomes the signal, replacing whatever the offset
                    // produced.
                    data[si] = PortMessage.ObfuscateSignalByte;
                }
                else if (si > ObfuscatePrefixLen + SerializedDataLen)
                {
                    if (data[si] == PortMessage.ObfuscateSignalByte)
                    {
                        data[si] += 1;
                    }
                }

                di += 1;
            }

            return data;
        }
    }
}
