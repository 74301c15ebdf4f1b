// Stand-in for Java.Security.MessageDigest: the digests of .NET under their Java names.
using System.Security.Cryptography;

namespace Java.Security
{
    public partial class MessageDigest : Java.Lang.Object
    {
        readonly IncrementalHash hash;
        MessageDigest(HashAlgorithmName name) { hash = IncrementalHash.CreateHash(name); }

        public static MessageDigest GetInstance(string algorithm)
        {
            // Only SHA-1 is known here; Java also offers MD5 and the SHA-2 digests.
            switch (algorithm.ToUpperInvariant())
            {
                case "SHA": case "SHA-1": case "SHA1": return new MessageDigest(HashAlgorithmName.SHA1);
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input) => hash.AppendData(input);
        public byte[] Digest() => hash.GetHashAndReset();
    }

    public partial class NoSuchAlgorithmException : Java.Lang.Exception { public NoSuchAlgorithmException(string message) : base(message) { } }
}
