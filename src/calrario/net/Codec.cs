/*
 * Converts dictionaries, lists, strings, numbers, booleans and nulls to a compact tagged binary
 * form, and converts that form back. encode writes a two-byte big-endian length prefix followed by
 * the tagged body. Dictionary keys are written in full the first time they appear in a message and
 * as one-byte indices after that, using a key table that is cleared for every message. decode
 * rebuilds the same table while reading, so both sides assign the same indices. Integers from 0 to
 * 244 take a single byte.
 */
using System;
using System.Collections.Generic;
using velleza;

namespace calrario.net {

    public class Codec
    {
        /// <summary>
        /// Tag bytes 0 to 10 name value types; any other byte value b is read as the small integer
        /// b - 11.
        /// </summary>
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
        /// A first occurrence is written as 0x80 ORed with the length, then the first character,
        /// then each later character XORed with the first. For example, "id" becomes 0x82, 105,
        /// then 100^105 = 13. A repeated key is written as its table index, which stays below 128.
        /// </summary>
        private void EncodeKey(string key, ByteArray bytes)
        {
            int b = Keys.IndexOf(key);
            if (b == -1)
            {
                b = Keys.Count;
                Keys.Add(key);
                bytes.writeByte(0x80 | key.Length);
                int a = key[0];
                bytes.writeByte(a);
                for (int i = 1; i < key.Length; ++i)
                {
                    bytes.writeByte(key[i] ^ a);
                }
            }
            else
            {
                bytes.writeByte(b);
            }
        }

        /// <summary>
        /// Values of 128 and above announce a new key with its length in the low seven bits; the
        /// decoded key is appended so that later indices resolve to it.
        /// </summary>
        private string DecodeKey(int id, ByteArray bytes)
        {
			if (id >= 128) {
                int count = id & 127;
                string key = "";
                int a = bytes.readByte();
                key = ((char)a).ToString();
                for(int i=0; i < count-1; ++i) {
                    key += ((char)(bytes.readByte()^a)).ToString();
                }
                Keys.Add (key);
				return key;
			} else if (id < Keys.Count) {
				return Keys [id];
			} else {
				// An index not yet in the table decodes to its own number as text.
				return id.ToString ();
			}
        }

        public ByteArray encode(object input)
        {
            ByteArray bytes = ByteArray.Get();
            // Reserves two bytes for the length, which is filled in after the body is written. For
            // example, a 300-byte body gets the prefix 0x01 0x2C.
            bytes.writeShort(0);
            Keys.Clear();
            internalEncode(input, bytes);
            int length = bytes.Length - 2;
            bytes.setByte(0, (length >> 8) & 0xFF);
            bytes.setByte(1, (length & 0xFF));
            return bytes;
        }

        /// <summary>
        /// Floating values are truncated to whole numbers, so a fractional part is lost.
        /// </summary>
        private static bool encodeNumber(Object input, ByteArray output)
        {
            bool result = false;
            long N = 0;

            if (input is int) 
            {
                N = (int)input;
                result = true;
            }
            else if (input is short)
            {
                N = (short)input;
                result = true;
            }
            else if (input is byte)
            {
                N = (byte)input;
                result = true;
            }
            else if (input is float)
            {
                N = (long)(float)input;
                result = true;
            }
            else if (input is long)
            {
                N = (long)input;
                result = true;
            }
            else if (input is double)
            {
                N = (long)(double)input;
                result = true;
            }
            if(result) {
                // For example, 7 is written as the single byte 18.
                if (N >= 0 && N < 245)
                {
                    output.writeByte((int)(N + 0xB));
                }
                else if (N >= 0 && N < 0xFFFF)
                {
                    output.writeByte(SHORT);
                    output.writeShort((int)N);
                }
                else if (N >= int.MinValue && N <= int.MaxValue)
                {
                    output.writeByte(INT);
                    output.writeInt((int)N);
                }
                else
                {
                    output.writeByte(LONG);
                    output.writeLong(N);
                }
            }
            return result;
        }
        
        private void internalEncode(Object input, ByteArray output)
        {
            // A null value writes only the NULL tag, because none of the later branches match
            // null.
            if (input == null)
            {
                output.writeByte(NULL);
            }
            if (encodeNumber(input, output))
            {
            }
            else if (input is string)
            {
                string str = (input as string);
                if (str.Length == 0) 
                {
                    output.writeByte(EMPTYSTR);
                }
                else
                {
                    byte[] utf = System.Text.Encoding.UTF8.GetBytes(str.ToCharArray());
                    // Short strings store their byte length minus one, which the decoder adds
                    // back. For example, "abc" becomes tag 9, then 2, then 3 bytes.
                    if (utf.Length < 256)
                    {
                        output.writeByte(UTF8);
                        output.writeByte(utf.Length - 1);
                    }
                    else
                    {
                        output.writeByte(UTF);
                        output.writeShort(utf.Length);
                    }
                    output.WriteBytes(utf, 0, utf.Length);
                }
            }
            else if (input is bool)
            {
                output.writeByte((((bool)input)) ? TRUE : FALSE);
            }
            else if (input is System.Collections.IList)
            {
                output.writeByte(LIST);
                System.Collections.IList list = input as System.Collections.IList;
                // The element count is written as two bytes, followed by each element encoded in
                // turn.
                output.writeShort(list.Count);
                for (int i = 0; i < list.Count; ++i)
                {
                    internalEncode(list[i], output);
                }
            }
            else if (input is System.Collections.IDictionary)
            {
                System.Collections.IDictionary dictionary = input as System.Collections.IDictionary;
                int a = dictionary.Keys.Count;
                output.writeByte(OBJECT);
                // The entry count takes one byte, and each entry is a key followed by its value.
                output.writeByte(a);
                foreach (object key in dictionary.Keys)
                {
                    EncodeKey(key.ToString(), output);
                    internalEncode(dictionary[key], output);
                }
            }
        }

        public object decode(ByteArray input)
        {
            Keys.Clear();
            return internalDecode(input);
        }

        private object internalDecode(ByteArray input)
        {
            int type = input.readByte();
            int len;
            switch (type)
            {
                case NULL:
                    return null;
                case SHORT:
                    return input.readShort();
                case INT:
                    return input.readInt();
                case EMPTYSTR:
                    return "";
                case UTF8:
                    len = input.readByte();
                    return input.ReadUTF(len + 1);
                case UTF:
                    len = input.readShort();
                    return input.ReadUTF(len);
                case TRUE: 
                    return true;
                case FALSE:
                    return false;
                case LONG:
                    return input.readLong();
                case LIST:
                    int count = input.readShort();
                    // The initial capacity is capped by the bytes still unread, because every
                    // element takes at least its tag byte.
                    List<object> list = new List<object>(Math.Max(0, Math.Min(count, input.Available)));
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(internalDecode(input));
                    }
                    return list;
                case OBJECT:
                    len = input.readByte();
                    Dynamic dictionary = new Dynamic();
                    for (int i = 0; i < len; ++i)
                    { 
                        // Masking with 255 keeps the key byte in the range 0 to 255, so the 128
                        // test in DecodeKey works.
                        string key = DecodeKey(input.readByte()&255, input);
                        dictionary[key] = internalDecode(input);
                    }
                    return dictionary;
                default:
                    return type - 0xB;
            }
        }

        /// <summary>
        /// Reads a key in the same XOR layout as DecodeKey, but does not add it to the key table.
        /// </summary>
        private static string decodeXorKey(ByteArray input, int count)
        {
            int a = input.readByte();
            string result = ((char)a).ToString();
            for (int i = 0; i < count - 1; ++i)
            {
                result += ((char)(input.readByte() ^ a)).ToString();
            }
            return result;
        }
    }
}
