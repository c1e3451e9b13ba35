/*
 * Growable byte buffer with a write end (length) and a read cursor (index), plus a static, locked
 * pool of reusable instances. Writes append at length and grow the array through EnsureCapacity.
 * Reads consume from index toward length in big-endian order, and return 0 instead of throwing
 * once the data runs out. Get hands out a pooled instance already cleared, while Release returns
 * one to the pool without clearing it.
 */
using System;
namespace velleza
{
	public class ByteArray
	{
		private byte[] buffer;
		private int length;
		private int index;
		/// <summary>
		/// Shared across threads, so every Pop and Add happens under a lock on this object.
		/// </summary>
		private static Bag<ByteArray> _pool = new Bag<ByteArray>( 128 ); 
		public static ByteArray Get()
		{
			ByteArray v = null;
			lock (_pool) { v = _pool.Pop(); }
			if (v == null) {
				v = new ByteArray();
			} else {
				v.Clear();
			}
			return v;
		}
		public static void Release( ByteArray array )
		{
			if (array != null) {
				lock (_pool) { _pool.Add( array ); }
			}
		}
		public ByteArray() : this(16) {}
		public ByteArray( int capacity )
		{
			buffer = new byte[ Math.Max(capacity, 16) ];
		}
		/// <summary>
		/// Wraps the given array itself, not a copy, and counts all of it as readable data; writes
		/// change the caller's array until growth replaces it.
		/// </summary>
		public ByteArray( byte[] initial )
		{
			buffer = initial;
			length = initial.Length;
		}
		public int Position {
			set {
				if (value < 0) { index = 0; return; }
				if (value < length) {
					index = value;
				} else if (length > 0) {
					index = length;
				}
			}
			get
			{ return index; }
		}
		public byte[] Buffer {
			get { return buffer; }
		}
		public int Length {
			get { return length; }
			// Clamped to 0..Capacity, so Length can never reach past the array.
			set { length = Math.Max( 0, Math.Min( value, buffer.Length ) ); }
		}
		public int Available {
			get { return length - index; }
		}
		public int Capacity {
			get { return buffer.Length; }
		}
		/// <summary>
		/// Growth is measured from length, not capacity: with capacity 16 and length 16,
		/// EnsureCapacity(1) allocates max(17, 24) = 24 bytes and copies the 16 used bytes.
		/// </summary>
		public void EnsureCapacity( int extra )
		{
			if (length + extra > buffer.Length) {
				byte[] newBuf = new byte[ Math.Max(length+extra, (int)(buffer.Length*1.5)) ];
				if (length > 0)
					Array.Copy( buffer, 0, newBuf, 0, length );
				buffer = newBuf;
			}
		}
		public void Clear()
		{
			index = length = 0;
		}
		public void WriteBytes( ByteArray source )
		{
			// Appends only the unread part of source, and leaves the source's read position
			// unchanged.
			WriteBytes( source.buffer, source.index, source.Available );
		}
		public void WriteBytes( byte[] source )
		{
			WriteBytes( source, 0, source.Length );
		}
		public void WriteBytes( byte[] source, int offset, int length )
		{
			if (length <= 0) return;
			EnsureCapacity( length );
			Array.Copy( source, offset, buffer, this.length, length );
			this.length += length;
		}
		public int readByte() {
			if (index < length)
				return buffer[index++];
		    return 0;
		}
		public int readShort() {
			int ch1 = readByte();
			int ch2 = readByte();
			return (ch1 << 8) | ch2;
		}
		public int readInt() {
			int ch1 = readByte();
			int ch2 = readByte();
			int ch3 = readByte();
			int ch4 = readByte();
			// Big-endian: bytes 01 02 03 04 give 0x01020304.
			return (ch4 | (ch3 << 8) | (ch2 << 16) | (ch1 << 24));
		}
		public long readLong() {
			int high = ((readByte() & 0xFF) << 24) | ((readByte() & 0xFF) << 16) |
				((readByte() & 0xFF) <<  8) | (readByte() & 0xFF);
			int low  = ((readByte() & 0xFF) << 24) | ((readByte() & 0xFF) << 16) | 
				((readByte() & 0xFF) <<  8) | (readByte() & 0xFF);
			// The low half is masked because widening a negative int sign-extends; without the
			// mask, a low half of 0xFFFFFFFF would set all upper 32 bits.
			return (((long) high) << 32) | (((long) low) & 0xFFFFFFFFL);
		}
		public void writeByte( int value ) {
			EnsureCapacity( 1 );
			buffer[length++] = (byte)value;
		}
		public void writeShort( int value ) {
			writeByte( (byte)(value>>8) );
			writeByte( (byte)value );
		}
		public void setByte( int index, int value)
		{
			// Bounds are the array capacity, not Length, and Length is not moved.
			if (index >= 0 && index < buffer.Length) buffer[index] = (byte)value;
		}
		public void writeInt( int value ) {
			writeByte( (byte)(value >> 24) );
			writeByte( (byte)(value >> 16) );
			writeByte( (byte)(value >> 8) );
			writeByte( (byte)value );
		}
		public void writeLong( long value ) {
			writeByte( (byte)(value >> 56) );
			writeByte( (byte)(value >> 48) );
			writeByte( (byte)(value >> 40) );
			writeByte( (byte)(value >> 32) );
			writeByte( (byte)(value >> 24) );
			writeByte( (byte)(value >> 16) );
			writeByte( (byte)(value >> 8) );
			writeByte( (byte)value );
		}
		public string ReadUTF( int len )
		{
			// Clamped to the unread bytes; a zero or negative result gives an empty string and
			// leaves the cursor where it is.
			len = Math.Min( len, length - index );
			string str = "";
			if (len > 0) {
				str = System.Text.Encoding.UTF8.GetString( buffer, index, len );
				index += len;
			}
			return str;
		}
	}
}
