// The Photon client stand-in's own datagram layout, shared with the metrics server stand-in: a kind
// byte, the code, the return code and debug message (used by responses), then the parameters, each
// a key byte and a value that is a string, a byte[] or null.
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    public class Datagram
    {
        public const byte Connect = 1;
        public const byte Connected = 2;
        public const byte Disconnect = 3;
        public const byte Request = 4;
        public const byte Response = 5;
        public const byte Event = 6;

        private const byte NullValue = 0;
        private const byte StringValue = 1;
        private const byte BytesValue = 2;

        public byte Kind;
        public byte Code;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Kind);
            writer.Write(Code);
            writer.Write(ReturnCode);
            WriteValue(writer, DebugMessage);
            writer.Write((byte)Parameters.Count);
            foreach (KeyValuePair<byte, object> parameter in Parameters)
            {
                writer.Write(parameter.Key);
                WriteValue(writer, parameter.Value);
            }
            return stream.ToArray();
        }

        public static Datagram FromBytes(byte[] data, int length)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(data, 0, length));
            Datagram datagram = new Datagram
            {
                Kind = reader.ReadByte(),
                Code = reader.ReadByte(),
                ReturnCode = reader.ReadInt16(),
                DebugMessage = (string)ReadValue(reader)
            };
            for (int count = reader.ReadByte(); count > 0; count--)
            {
                byte key = reader.ReadByte();
                datagram.Parameters[key] = ReadValue(reader);
            }
            return datagram;
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            string text = value as string;
            byte[] bytes = value as byte[];
            if (text != null)
            {
                writer.Write(StringValue);
                writer.Write(text);
            }
            else if (bytes != null)
            {
                writer.Write(BytesValue);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else
            {
                writer.Write(NullValue);
            }
        }

        private static object ReadValue(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case StringValue:
                    return reader.ReadString();
                case BytesValue:
                    return reader.ReadBytes(reader.ReadInt32());
                default:
                    return null;
            }
        }
    }
}
