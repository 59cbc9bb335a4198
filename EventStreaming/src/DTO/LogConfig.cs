/*
 * Configuration data holder whose base info and per-event entries are dictionary-typed values.
 */
using System.Collections;

namespace EventStreaming.DTO
{
    public class LogConfig<T> where T : IDictionary
    {
        public string base_url;
        public string version;
        public int base_percent;
        public T base_info;
        public T[] events;
    }
}
