// Stand-in for UnityEngine.Networking (UNET): the host is the server and the only client; writer and reader handle real bytes.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// This is always true and Spawn does nothing here, while Unity reports whether the server
        /// has started and Spawn creates the object on connected clients.
        /// </summary>
        public static bool active => true;
        public static void Spawn(GameObject obj) { }
    }

    public static class NetworkClient
    {
        /// <summary>
        /// This is always true here, while Unity's NetworkClient.active reports whether a client is
        /// running.
        /// </summary>
        public static bool active => true;
    }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public byte[] ToArray() => bytes.ToArray();

        public void Write(byte value) => bytes.Add(value);
        public void Write(bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void Write(int value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(uint value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(float value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }

        public void Write(string value)
        {
            byte[] s = Encoding.UTF8.GetBytes(value ?? "");
            bytes.AddRange(BitConverter.GetBytes((ushort)s.Length));
            bytes.AddRange(s);
        }

        // Variable length: 7 bits a byte, low bits first, high bit set when more follow.
        public void WritePackedUInt32(uint value)
        {
            for (; value >= 0x80; value >>= 7) bytes.Add((byte)(value | 0x80));
            bytes.Add((byte)value);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] data;
        private int pos;

        public NetworkReader(byte[] buffer) { data = buffer; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        private int Take(int n)
        {
            if (pos + n > data.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
            pos += n;
            return pos - n;
        }

        public byte ReadByte() => data[Take(1)];
        public bool ReadBoolean() => ReadByte() != 0;
        public int ReadInt32() => BitConverter.ToInt32(data, Take(4));
        public uint ReadUInt32() => BitConverter.ToUInt32(data, Take(4));
        public float ReadSingle() => BitConverter.ToSingle(data, Take(4));
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public string ReadString()
        {
            int n = BitConverter.ToUInt16(data, Take(2));
            return Encoding.UTF8.GetString(data, Take(n), n);
        }

        public uint ReadPackedUInt32()
        {
            uint v = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                v |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) return v;
            }
        }
    }
}
