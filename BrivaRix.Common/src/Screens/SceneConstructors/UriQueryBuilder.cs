/*
 * Builds a uri query in one StringBuilder: the constructor notes whether the start uri already has
 * a '?', and each appended argument then adds '?' or '&' before it, so calls can be chained and
 * end with Build.
 */
using System;
using System.Globalization;
using System.Text;

namespace BrivaRix.Common.Screens.SceneConstructors
{
    /// <summary>
    /// Appends name=value arguments to a start uri, escaping each value.
    /// </summary>
    public class UriQueryBuilder
    {
        private readonly StringBuilder _builder;
        private bool _hasQuery;

        public UriQueryBuilder(string uri)
        {
            _builder = new StringBuilder(uri ?? string.Empty);
            // A start uri such as "page?x=1" makes the very first appended argument begin with
            // '&'.
            _hasQuery = _builder.ToString().Contains("?");
        }

        /// <summary>
        /// A null value is sent as an empty argument.
        /// </summary>
        public UriQueryBuilder AppendArgument(string name, object value)
        {
            // The invariant culture keeps a value such as 1.5 as "1.5" whatever the device's
            // locale.
            var text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            _builder.Append(_hasQuery ? "&" : "?");
            _builder.Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(text));
            _hasQuery = true;
            return this;
        }

        public UriQueryBuilder AppendArgumentIf(bool condition, string name, object value)
        {
            return condition ? AppendArgument(name, value) : this;
        }

        public string Build()
        {
            return _builder.ToString();
        }
    }
}
