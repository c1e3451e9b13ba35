using System;

namespace Velleza.Core.core.util.Crypto
{
    public class MD5
    {
        private byte[] _data;

        public MD5(byte[] data)
        {
            _data = data;
        }

        public string getMD5()
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(_data)).ToLowerInvariant();
        }
    }
}
