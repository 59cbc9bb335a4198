// A plain stand-in of the Android API (no Android runs here): the certificate an app is signed with.
namespace Android.Content.PM
{
    public class Signature : Java.Lang.Object
    {
        private readonly byte[] _bytes;

        public Signature(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] ToByteArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
