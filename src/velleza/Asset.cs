/*
 * Loads a file from the Android app's packaged assets through GameActivity.I.Assets as a string, a
 * parsed Xml document or raw bytes, chosen by T. Any exception while opening, reading or parsing
 * yields null, and any other T yields default(T).
 */
using Android.Content;
using Velleza;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// an asset management system
namespace velleza {
    public static class Asset {
        public static T Load<T>(string path) {
            if (typeof(T) == typeof(string)) {
                string txt = null;
                try {
                    using (StreamReader sr = new StreamReader(GameActivity.I.Assets.Open(path))) {
                        txt = sr.ReadToEnd();
                    }
                } catch (System.Exception) {
                }
                // The cast through object lets the string be returned as T once the typeof check
                // has matched.
                return (T)(object)txt;
            } else if (typeof(T) == typeof(Xml)) {
                Xml xml = null;
                try {
                    using (StreamReader sr = new StreamReader(GameActivity.I.Assets.Open(path))) {
                        xml = Xml.Parse(sr.ReadToEnd(), false);
                    }
                } catch (System.Exception) {
                }
                return (T)(object)xml;
            } else if (typeof(T) == typeof(byte[])) {
                byte[] data = null;
                try {
                    // The StreamReader is never read from, so copying its BaseStream gives the
                    // file's bytes with no text decoding.
                    using (StreamReader sr = new StreamReader(GameActivity.I.Assets.Open(path))) {
                        using (var memoryStream = new MemoryStream()) {
                            sr.BaseStream.CopyTo(memoryStream);
                            data = memoryStream.ToArray();
                        }
                    }
                } catch (Exception) {
                }
                return (T)(object)data;
            }
            return default(T);
        }
    }

}
