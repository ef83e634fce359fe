/*
 * Turns nested values (numbers, strings, booleans, lists, dictionaries, null) into a compact
 * tagged byte format and back. encode prefixes the body with a 2-byte big-endian length, and
 * decode expects input placed after that header, as BaseNetwork reads it. Each value starts with a
 * one-byte tag, and bytes above 10 carry small numbers directly. Dictionary keys are written in
 * full once and then as an index into Keys. Keys is cleared per message, so both sides must meet
 * keys in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velleza;
using System.Text;

namespace Calrario.Net
{
	public class Codec
	{
		public const int INT = 0;
		public const int SHORT = 1;
		public const int LONG = 2;
		public const int LIST = 3;
		public const int OBJECT = 4;
		public const int TRUE = 5;
		public const int FALSE = 6;
		public const int UTF = 7;
		public const int NULL = 8;
		public const int UTF8 = 9;
		public const int EMPTYSTR = 10;
		private List<string> Keys = new List<string>();

		/// <summary>
		/// Example: the first "ab" writes 130 (128 | 2), 'a', then 'b' XOR 'a' = 3; a later "ab"
		/// writes only its index.
		/// </summary>
		private void EncodeKey(string key, ByteArray bytes)
		{
			int index = Keys.IndexOf(key);
			if (index == -1)
			{
				index = Keys.Count;
				Keys.Add(key);
				bytes.writeByte((128 | key.Length));
				int first = key[0];
				bytes.writeByte(first);
				for (int i = 1; i < key.Length; i++)
				{
					bytes.writeByte(key[i] ^ first);
				}
			}
			else
			{
				bytes.writeByte(index);
			}
		}

		private string DecodeKey(int id, ByteArray bytes)
		{
			if (id >= 128)
			{
				int count = id & 127;
				int first = bytes.readByte();
				string key = ((char)first).ToString();
				for (int i = 0; i < count - 1; i++)
				{
					key += ((char)(bytes.readByte() ^ first)).ToString();
				}
				Keys.Add(key);
				return key;
			}
			else
			{
				return Keys[id];
			}
		}

		public ByteArray encode(object input)
		{
			ByteArray bytes = ByteArray.Get();
			// Placeholder for the length. Example: a 300-byte body sets bytes 1 and 44.
			bytes.writeShort(0);
			Keys.Clear();
			internalEncode(input, bytes);
			int len = bytes.Length - 2;
			bytes.setByte(0, (len >> 8) & 255);
			bytes.setByte(1, len & 255);
			return bytes;
		}

		/// <summary>
		/// Floats and doubles lose their fraction. Example: 7 is the single byte 18, 300 is SHORT
		/// plus 2 bytes, -1 is INT plus 4 bytes; only values outside the int range use LONG.
		/// </summary>
		private static bool encodeNumber(object input, ByteArray output)
		{
			bool isNumber = false;
			long value = 0;
			if (input is int)
			{
				value = (int)input;
				isNumber = true;
			}
			else if (input is short)
			{
				value = (short)input;
				isNumber = true;
			}
			else if (input is byte)
			{
				value = (byte)input;
				isNumber = true;
			}
			else if (input is float)
			{
				value = (long)((float)input);
				isNumber = true;
			}
			else if (input is long)
			{
				value = (long)input;
				isNumber = true;
			}
			else if (input is double)
			{
				value = (long)((double)input);
				isNumber = true;
			}
			if (isNumber)
			{
				// Values 0 to 244 are shifted past the tags 0 to 10 into bytes 11 to 255.
				if (value >= 0 && value < 245)
				{
					output.writeByte((int)(value + 11));
				}
				else if (value >= 0 && value < 65535)
				{
					output.writeByte(Codec.SHORT);
					output.writeShort((int)value);
				}
				else if (value >= int.MinValue && value <= int.MaxValue)
				{
					output.writeByte(Codec.INT);
					output.writeInt((int)value);
				}
				else
				{
					output.writeByte(Codec.LONG);
					output.writeLong(value);
				}
				return true;
			}
			return false;
		}

		private void internalEncode(object input, ByteArray output)
		{
			if (input == null)
				output.writeByte(Codec.NULL);
			if (encodeNumber(input, output))
			{
				return;
			}
			if (input is string)
			{
				string str = input as string;
				if (str.Length == 0)
				{
					output.writeByte(EMPTYSTR);
					return;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(str.ToCharArray());
				// Short strings store length minus one so 1 to 255 bytes fit in a byte, which is
				// why the empty string has its own tag. Example: "hi" is 9, 1, then its two bytes.
				if (bytes.Length < 256)
				{
					output.writeByte(Codec.UTF8);
					output.writeByte(bytes.Length - 1);
				}
				else
				{
					output.writeByte(Codec.UTF);
					output.writeShort(bytes.Length);
				}
				output.WriteBytes(bytes, 0, bytes.Length);
			}
			else if (input is bool)
			{
				output.writeByte((bool)input ? Codec.TRUE : Codec.FALSE);
			}
			else if (input is IList)
			{
				output.writeByte(Codec.LIST);
				IList list = input as IList;
				output.writeShort(list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					internalEncode(list[i], output);
				}
			}
			else if (input is IDictionary)
			{
				IDictionary obj = input as IDictionary;
				int count = obj.Keys.Count;
				output.writeByte(Codec.OBJECT);
				output.writeByte(count);
				foreach (object key in obj.Keys)
				{
					EncodeKey(key.ToString(), output);
					internalEncode(obj[key], output);
				}
			}
			return;
		}

		public object decode(ByteArray input)
		{
			Keys.Clear();
			return internalDecode(input);
		}

		private object internalDecode(ByteArray input)
		{
			int id = input.readByte();
			switch(id)
			{
				
				case Codec.NULL:
					return null;

				case SHORT:
					return input.readShort();

				case INT:
					return input.readInt();

				case EMPTYSTR:
					return "";

				case UTF8:
				{
					int len = input.readByte();
					return input.ReadUTF(len + 1);
				}

				case UTF:
				{
					int len = input.readShort();
					return input.ReadUTF(len);
				}

				case TRUE:
					return true;

				case FALSE:
					return false;

				case LONG:
					return input.readLong();

				case LIST:
					int listSize = input.readShort();
					List<object> list = new List<object>(listSize);
					for (int i = 0; i < listSize; i++)
					{
						list.Add(internalDecode(input));
					}
					return list;

				case OBJECT:
				{
					int obSize = input.readByte();
					Dynamic obj = new Dynamic();
					for (int i = 0; i < obSize; i++)
					{
						// A byte of 128 or more starts a new key whose low 7 bits give its length;
						// lower bytes index keys already read in this message.
						string key = DecodeKey(input.readByte() & 255, input);
						obj[key] = internalDecode(input);
					}
					return obj;
				}
				default:
					// Any other tag is a small number: 18 decodes to 7.
					return id - 11;
			}
		}

		private static string decodeXorKey(ByteArray input, int count)
		{
			int first = input.readByte();
			string key = ((char)first).ToString();
			for (int i = 0; i < count - 1; i++)
			{
				key += ((char)(input.readByte() ^ first)).ToString();
			}
			return key;
		}
	}
}
