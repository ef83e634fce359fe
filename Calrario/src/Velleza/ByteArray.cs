/*
 * A growable byte buffer with a write end (length) and a read cursor (index). Writes append at
 * length and grow the array; reads consume from index toward length. Multi-byte values are
 * big-endian both ways, with the most significant byte first. Get and Release share one pool under
 * a lock. Get clears an instance it reuses, so the old bytes stay in the array but count as empty.
 */
namespace Velleza
{
    public class ByteArray
    {
		/// <summary>
		/// Only the first length bytes hold data; the rest is spare capacity.
		/// </summary>
		private byte[] buffer;
		private int length;
		/// <summary>
		/// Read cursor; the Position setter keeps it between 0 and length.
		/// </summary>
		private int index;

		static Bag<ByteArray> _pool = new Bag<ByteArray>(128);

		public static ByteArray Get()
		{
			ByteArray ret = null;
			// When the pool gives back null, a new 16-byte instance is made. A reused one keeps
			// its capacity and has only its length and index reset.
			lock (_pool) ret = _pool.Pop();
			if (ret == null)
				ret = new ByteArray();
			else
				ret.Clear();
			return ret;
		}

		/// <summary>
		/// The instance is cleared on the next Get, not here, so the caller must stop using it once
		/// released.
		/// </summary>
		public static void Release(ByteArray array)
		{
			if (array != null)
				lock (_pool) _pool.Add(array);
		}

		public ByteArray() : this(16) { }

		public ByteArray(int capacity)
		{
			// Capacity never drops below 16, so new ByteArray(4) still allocates 16 bytes.
			buffer = new byte[System.Math.Max(capacity, 16)];
		}

		public ByteArray(byte[] initial)
		{
			// The given array is used directly and counts as fully written, so reading starts at 0
			// over all its bytes.
			buffer = initial;
			length = initial.Length;
		}

		public int Position
		{
			get { return index; }
			// Negative values clamp to 0, and values at or past length move the cursor to the end.
			// Example: with length 10, Position = 25 gives 10. With length 0, a too-large value
			// leaves index unchanged.
			set
			{
				if (value < 0) index = 0;
				else if (value < length)
				{
					index = value;
				}
				else
				{
					if (length > 0) index = length;
				}
			}
		}

		public byte[] Buffer { get { return buffer; } }

		public int Length { get { return this.length; } set { this.length = System.Math.Max(0, System.Math.Min(value, buffer.Length)); } }

		public int Available { get { return this.length - this.index; } }

		public int Capacity { get { return buffer.Length; } }

		/// <summary>
		/// Grows to the larger of the needed size and 1.5 times the current size, copying only the
		/// valid bytes. Example: capacity 16, length 14, extra 4 needs 18, and 1.5 × 16 is 24, so
		/// the new array has 24 bytes.
		/// </summary>
		public void EnsureCapacity(int extra)
		{
			if (length + extra <= buffer.Length) return;

			var buf = new byte[System.Math.Max(length + extra, (int)(buffer.Length * 1.5))];
			if (length > 0)
				System.Array.Copy(this.buffer, 0, buf, 0, length);
			this.buffer = buf;
		}

		public void Clear()
		{
			index = length = 0;
		}

		/// <summary>
		/// Copies the unread part of source without moving source's cursor.
		/// </summary>
		public void WriteBytes(ByteArray source)
		{
			WriteBytes(source.buffer, source.index, source.Available);
		}

		public void WriteBytes(byte[] source)
		{
			WriteBytes(source, 0, source.Length);
		}

		public void WriteBytes(byte[] source, int offset, int length)
		{
			if (length <= 0) return;
			EnsureCapacity(length);
			// The parameter length shadows the field, so the append position must be written as
			// this.length.
			System.Array.Copy(source, offset, this.buffer, this.length, length);
			this.length += length;
		}

		public int readByte()
		{
			// Past the end it returns 0 and leaves the cursor alone, so reading beyond the data
			// gives zeros instead of an error.
			if (index < length)
			{
				return buffer[index++];
			}
			return 0;
		}

		public int readShort()
		{
			int first = readByte();
			int second = readByte();
			// Example: bytes 0x12, 0x34 give 0x1234. The result is not sign-extended and stays in
			// 0..65535.
			return (first << 8 | second);
		}

		public int readInt()
		{
			int first = readByte();
			int second = readByte();
			int third = readByte();
			int fourth = readByte();
			// A first byte of 0x80 or more gives a negative int.
			return (fourth | third << 8 | second << 16 | first << 24);
		}

		public long readLong()
		{
			int hi = (((readByte() & 0xFF) << 24) | ((readByte() & 0xFF) << 16) |
					  ((readByte() & 0xFF) << 8) | (readByte() & 0xFF));
			int low = (((readByte() & 0xFF) << 24) | ((readByte() & 0xFF) << 16) |
					  ((readByte() & 0xFF) << 8) | (readByte() & 0xFF));
			// low is masked to 32 bits so its sign cannot spill into the high half.
			return ((long)hi) << 32 | (low & 0xFFFFFFFFL);
		}

		public void writeByte(int value)
		{
			EnsureCapacity(1);
			buffer[length++] = (byte)value;
		}

		public void writeShort(int value)
		{
			writeByte((byte)(value >> 8));
			writeByte((byte)value);
		}

		/// <summary>
		/// Writes anywhere in the whole array, not only below length, and does not change length.
		/// An index outside the array is ignored.
		/// </summary>
		public void setByte(int index, int value)
		{
			if (index >= 0 && index < buffer.Length)
				buffer[index] = (byte)value;
		}

		public void writeInt(int value)
		{
			writeByte((byte)(value >> 24));
			writeByte((byte)(value >> 16));
			writeByte((byte)(value >> 8));
			writeByte((byte)(value));
		}

		public void writeLong(long value)
		{
			writeByte((byte)(value >> 56));
			writeByte((byte)(value >> 48));
			writeByte((byte)(value >> 40));
			writeByte((byte)(value >> 32));
			writeByte((byte)(value >> 24));
			writeByte((byte)(value >> 16));
			writeByte((byte)(value >> 8));
			writeByte((byte)value);
		}

		public string ReadUTF(int len)
		{
			// len is clamped to the unread byte count. Bytes are consumed only when something is
			// decoded.
			len = System.Math.Min(len, this.length - index);
			string ret = "";
			if (len > 0)
			{
				ret = System.Text.Encoding.UTF8.GetString(this.buffer, index, len);
				index += len;
			}
			return ret;
		}
    }
}
