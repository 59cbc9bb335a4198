// A plain stand-in of the Android API (no Android runs here): a hash over the bytes given to Update.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        private readonly Func<byte[], byte[]> _hash;
        private readonly MemoryStream _input = new MemoryStream();

        private MessageDigest(Func<byte[], byte[]> hash)
        {
            _hash = hash;
        }

        /// <summary>
        /// "SHA" and "SHA-1" are SHA-1, as in Java.
        /// </summary>
        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm.ToUpperInvariant())
            {
                case "SHA":
                case "SHA-1":
                case "SHA1":
                    return new MessageDigest(SHA1.HashData);
                case "SHA-256":
                    return new MessageDigest(SHA256.HashData);
                case "MD5":
                    return new MessageDigest(MD5.HashData);
                default:
                    throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input)
        {
            _input.Write(input, 0, input.Length);
        }

        /// <summary>
        /// Hashes what was given and starts over.
        /// </summary>
        public byte[] Digest()
        {
            var result = _hash(_input.ToArray());
            _input.SetLength(0);
            return result;
        }
    }
}
