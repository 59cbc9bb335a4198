// Stand-in of HockeyApp's crash upload (see Server): keeps each crash sent.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServer
{
    /// <summary>
    /// HockeyApp's crash upload (POST {appId}/crashes/ of a form: raw, description, userID, contact,
    /// sdk, sdk_version): keeps each crash and answers 201 with its id.
    /// </summary>
    public class HockeyAppServer
    {
        private readonly List<Dictionary<string, string>> _crashes = new List<Dictionary<string, string>>();

        /// <summary>
        /// The crashes received so far, each as its form fields plus "appId".
        /// </summary>
        public List<Dictionary<string, string>> Crashes
        {
            get
            {
                lock (_crashes)
                {
                    return new List<Dictionary<string, string>>(_crashes);
                }
            }
        }

        public string Answer(string path, string body, out int status)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || parts[1] != "crashes")
            {
                status = 404;
                return string.Empty;
            }
            var crash = new Dictionary<string, string> { { "appId", parts[0] } };
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nameValue = pair.Split(new[] { '=' }, 2);
                crash[Uri.UnescapeDataString(nameValue[0])] = nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1].Replace('+', ' ')) : string.Empty;
            }
            int id;
            lock (_crashes)
            {
                _crashes.Add(crash);
                id = _crashes.Count;
            }
            status = 201;
            return JsonConvert.SerializeObject(new { id, status = "created" });
        }
    }
}
