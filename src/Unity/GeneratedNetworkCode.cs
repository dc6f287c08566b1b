/*
 * Static helpers that read and write arrays of Unity networking types as a UInt16 element count
 * followed by each element in order. Writers send a count of 0 for a null array, and readers turn
 * a count of 0 into a new empty array, so a null array arrives as empty. The count is the only
 * framing, so each read must match the element type that was written. WriteVector3Array produces
 * the same bytes as _WriteArrayVector3_None.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
namespace Unity
{
    public class GeneratedNetworkCode
    {
        public static UnityEngine.GameObject[] _ReadArrayGameObject_None(NetworkReader reader)
        {
            // The leading count tells how many GameObject references follow.
            UInt16 num = reader.ReadUInt16();
            if (num == 0)
                return new UnityEngine.GameObject[0];

            UnityEngine.GameObject[] value = new UnityEngine.GameObject[num];
            for (ushort i = 0; i < num; i++)
            {
                value[i] = reader.ReadGameObject();
            }
            return value;
        }

        public static Vector3[] _ReadArrayVector3_None (NetworkReader reader)
		{
			var num = reader.ReadUInt16();
			if (num == 0)
				return new Vector3[0];

			var value = new Vector3[num];
			for (ushort i = 0; i < num; i++)
			{
				value[i] = reader.ReadVector3();
			}
			return value;
		}

        public static void _WriteArrayVector3_None (NetworkWriter writer, Vector3[] value)
		{
			if (value == null)
			{
				writer.Write((UInt16)0);
				return;
			}
			// E.g. three vectors are written as the count 3 followed by three Vector3 values.
			var num = (UInt16)value.Length;
			writer.Write(num);
			for (ushort i = 0; i < value.Length; i++)
			{
				writer.Write(value[i]);
			}
		}

        public static void WriteVector3Array (NetworkWriter writer, Vector3[] value)
		{
			if (value == null)
			{
				writer.Write((UInt16)0);
				return;
			}
			var num = (UInt16)value.Length;
			writer.Write(num);
			for (ushort i = 0; i < value.Length; i++)
			{
				writer.Write(value[i]);
			}
		}

        /// <summary>
        /// Reads the layout written by _WriteArrayNetworkInstanceId_None.
        /// </summary>
        public static NetworkInstanceId[] _ReadArrayNetworkInstanceId_None(NetworkReader reader)
        {
            UInt16 num = reader.ReadUInt16();
            if (num == 0)
                return new NetworkInstanceId[0];

            NetworkInstanceId[] value = new NetworkInstanceId[num];
            for (ushort i = 0; i < num; i++)
            {
                value[i] = reader.ReadNetworkId();
            }
            return value;
        }

        /// <summary>
        /// Reads the layout written by _WriteArrayVector2_None.
        /// </summary>
        public static Vector2[] _ReadArrayVector2_None(NetworkReader reader)
        {
            var num = reader.ReadUInt16();
            if (num == 0)
                return new Vector2[0];

            var value = new Vector2[num];
            for (ushort i = 0; i < num; i++)
            {
                value[i] = reader.ReadVector2();
            }
            return value;
        }

        public static void _WriteArrayNetworkInstanceId_None(NetworkWriter writer, NetworkInstanceId[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (ushort i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public static void _WriteArrayVector2_None(NetworkWriter writer, Vector2[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            var num = (UInt16)value.Length;
            writer.Write(num);
            for (ushort i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
	}
}
