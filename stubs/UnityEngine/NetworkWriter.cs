// Stand-in for the Unity engine's UNet messages, which cannot be had here: a real byte format
// (little-endian numbers, length-prefixed UTF-8 strings, 7-bit packed integers, objects by netId).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkWriter
    {
        private readonly List<byte> buffer = new List<byte>();

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        public void Write(ushort value)
        {
            buffer.Add((byte)value);
            buffer.Add((byte)(value >> 8));
        }

        /// <summary>
        /// The UTF-8 byte count as a UInt16, then the bytes; null is written as "".
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            Write((ushort)bytes.Length);
            buffer.AddRange(bytes);
        }

        /// <summary>
        /// Seven bits a byte, lowest first, the high bit set while more follow: 0 to 127 take one
        /// byte.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80)
            {
                buffer.Add((byte)(value | 0x80));
                value >>= 7;
            }
            buffer.Add((byte)value);
        }

        private void Write(float value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            buffer.AddRange(bytes);
        }

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        /// <summary>
        /// An object travels as its netId; null, or an object never spawned, as 0.
        /// </summary>
        public void Write(GameObject value)
        {
            NetworkIdentity identity = value == null ? null : value.GetComponent<NetworkIdentity>();
            Write(identity == null ? new NetworkInstanceId(0) : identity.netId);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;
        private int position;

        public NetworkReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        private byte ReadByte()
        {
            if (position >= buffer.Length)
            {
                throw new IndexOutOfRangeException($"NetworkReader: read past the end of {buffer.Length} bytes");
            }
            return buffer[position++];
        }

        public ushort ReadUInt16()
        {
            return (ushort)(ReadByte() | ReadByte() << 8);
        }

        public string ReadString()
        {
            int length = ReadUInt16();
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[i] = ReadByte();
            }
            return Encoding.UTF8.GetString(bytes);
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
        }

        private float ReadSingle()
        {
            byte[] bytes = { ReadByte(), ReadByte(), ReadByte(), ReadByte() };
            return BinaryPrimitives.ReadSingleLittleEndian(bytes);
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        /// <summary>
        /// The spawned object of the netId that was written, or null.
        /// </summary>
        public GameObject ReadGameObject()
        {
            return NetworkServer.FindLocalObject(ReadNetworkId());
        }
    }
}
