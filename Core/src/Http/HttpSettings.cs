namespace Core.Http
{
    public class HttpSettings
    {
        /// <summary>
        /// Whether replies are asked for deflate/gzip compressed.
        /// </summary>
        public bool IsCompressionEnabled { get; set; }
    }
}
