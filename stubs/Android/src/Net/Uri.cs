// A plain stand-in of the Android API (no Android runs here): a parsed URI string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>
        /// The part before the first ':', or null for a relative URI.
        /// </summary>
        public string Scheme
        {
            get
            {
                int colon = _text.IndexOf(':');
                return colon > 0 ? _text.Substring(0, colon) : null;
            }
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
