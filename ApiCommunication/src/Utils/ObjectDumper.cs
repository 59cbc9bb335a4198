/*
 * Renders an object as indented JSON for log messages, omitting members with default values.
 * Serialization errors produce a marker text naming the type instead of an exception.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using XLog.Formatters;

namespace ApiCommunication.Utils
{
    public static class ObjectDumper
    {
        public static string Dump(object request)
        {
            int bufferIndex;
            var buffer = FixedStringBuilderPool.Get(out bufferIndex);

            try
            {
                using (var jsonWriter = new StringWriter(buffer))
                using (var writer = new JsonTextWriter(jsonWriter))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;

                    var serializer = new JsonSerializer
                    {
                        DefaultValueHandling = DefaultValueHandling.Ignore
                    };

                    serializer.Serialize(writer, request);
                }

                // ToString copies the text before the finally block hands the builder back to the
                // pool.
                return buffer.ToString();
            }
            catch
            {
                return "!!! Object Dump failed !!! Type: " + (request != null ? request.GetType().Name : "null");
            }
            finally
            {
                // Runs on success and failure alike, so the pooled builder goes back once
                // serialization has been attempted.
                FixedStringBuilderPool.Return(bufferIndex, buffer);
            }
        }
    }
}
