/*
 * Downloads JSON from the given URI and deserializes it into Group entries. Any download or parse
 * exception yields an empty array, so callers receive zero groups instead of an error.
 */
using System.Net;
using BrivaRix.Android.Amazon.HeroWidgets.Entities;
using Newtonsoft.Json;

namespace BrivaRix.Android.Amazon.HeroWidgets.Configuration
{
    internal static class ConfigurationProvider
    {
        public static Group[] GetConfiguration(string uri)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    return JsonConvert.DeserializeObject<Group[]>(webClient.DownloadString(uri));
                }
            }
            catch
            {
                return new Group[0];
            }
        }
    }
}
