namespace Velleza.Util.Crypto
{
    /// <summary>
    /// MD5 digest of a byte array.
    /// </summary>
    public class MD5
    {
        readonly byte[] _data;

        public MD5(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// The digest as 32 lowercase hex digits.
        /// </summary>
        public string getMD5()
        {
            return System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(_data)).ToLowerInvariant();
        }
    }
}
