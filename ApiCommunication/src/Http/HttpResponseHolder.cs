/*
 * Keeps the two most recent string responses in a shared, locked queue, skipping requests whose
 * URI contains an ignore-list path, and returns them joined by CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Http;

namespace ApiCommunication.Http
{
    public static class HttpResponseHolder
    {
        static readonly Queue<HttpResponse<string>> Responses = new Queue<HttpResponse<string>>(Capacity);
        /// <summary>
        /// A const, so it is already set when Responses is built above it.
        /// </summary>
        const int Capacity = 2;

        static readonly string[] IgnoreList =
        new[]
        {
            "contests/get_contests_list.do",
        };

        public static void HoldResponse(HttpResponse<string> response)
        {
            if (response.Request.Uri != null && IgnoreList.Any(s => response.Request.Uri.Contains(s)))
            {
                return;
            }

            lock (Responses)
            {
                if (Responses.Count == Capacity && Responses.Count > 0)
                {
                    // Drops the oldest: with A and B held, C arriving leaves B and C.
                    Responses.Dequeue();
                }

                Responses.Enqueue(response);
            }
        }

        public static string GetLastResponses()
        {
            string s;
            lock (Responses)
            {
                s = string.Join("\r\n", Responses);
            }

            return s;
        }
    }
}
