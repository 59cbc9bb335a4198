// A plain stand-in of the Android API (no Android runs here): Base64 as Android writes it; by
// default in lines of 76 characters, each ending with a newline.
using System;
using System.Text;

namespace Android.Util
{
    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var text = Convert.ToBase64String(input);
            if ((flags & Base64Flags.NoPadding) != 0)
            {
                text = text.TrimEnd('=');
            }
            if ((flags & Base64Flags.UrlSafe) != 0)
            {
                text = text.Replace('+', '-').Replace('/', '_');
            }
            if ((flags & Base64Flags.NoWrap) != 0)
            {
                return text;
            }
            var newline = (flags & Base64Flags.Crlf) != 0 ? "\r\n" : "\n";
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i += 76)
            {
                result.Append(text, i, Math.Min(76, text.Length - i)).Append(newline);
            }
            return result.ToString();
        }
    }
}
