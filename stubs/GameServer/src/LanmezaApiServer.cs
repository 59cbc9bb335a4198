// Stand-in of the Lanmeza API server (see Server): its users, their contacts and messages.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The Lanmeza API (Lanmeza.Common.Api.LanmezaApi, BASE_API_URL = <server>/lanmeza/): each
    /// access token seen is one Lanmeza user; its contacts are the other users (who have the app)
    /// and a few people of its own who don't, and messages go to a known user's inbox. Replies
    /// carry the API's status codes.
    /// </summary>
    public class LanmezaApiServer
    {
        private const int Success = 0;
        private const int NotAuthenticated = 5;
        private const int InvalidDestination = 9;
        private const int BadParameters = 11;
        private const int ContactsWithoutTheApp = 2;

        private class LanmezaUser
        {
            public string Id;
            public string Name;
            public readonly List<JObject> Inbox = new List<JObject>();
            // The user's contacts who don't have the app.
            public readonly List<LanmezaUser> Outside = new List<LanmezaUser>();
        }

        private readonly Dictionary<string, LanmezaUser> _byToken = new Dictionary<string, LanmezaUser>();

        public string Answer(string method, string body)
        {
            lock (_byToken)
            {
                var request = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                var token = (string)request["token"];
                if (string.IsNullOrWhiteSpace(token))
                {
                    return Status(NotAuthenticated);
                }
                LanmezaUser user;
                if (!_byToken.TryGetValue(token, out user))
                {
                    var number = _byToken.Count + 1;
                    user = new LanmezaUser { Id = "lz" + number, Name = "Lanmeza player " + number };
                    _byToken[token] = user;
                    for (var i = 1; i <= ContactsWithoutTheApp; i++)
                    {
                        user.Outside.Add(new LanmezaUser { Id = user.Id + "-c" + i, Name = "Contact " + i + " of " + user.Name });
                    }
                }

                switch (method)
                {
                    case "get_profile":
                        return JsonConvert.SerializeObject(new { status = Success, user.Id, user.Name, Photo = (string)null });
                    case "get_contacts":
                        var book = _byToken.Values.Where(u => u != user)
                            .ToDictionary(u => u.Id, u => new { u.Name, Photo = (string)null, Language = "en", Has = true });
                        foreach (var contact in user.Outside)
                        {
                            book[contact.Id] = new { contact.Name, Photo = (string)null, Language = "en", Has = false };
                        }
                        return JsonConvert.SerializeObject(new { status = Success, AppAddressBook = book });
                    case "on_active_user":
                        return Status(Success);
                    case "send_message":
                        var dest = _byToken.Values.Concat(user.Outside).FirstOrDefault(u => u.Id == (string)request["dest"]);
                        if (dest == null)
                        {
                            return Status(InvalidDestination);
                        }
                        request.Remove("token");
                        request["from"] = user.Id;
                        dest.Inbox.Add(request);
                        return JsonConvert.SerializeObject(new { status = Success, seq = (int?)request["seq"] ?? 0 });
                    default:
                        return Status(BadParameters);
                }
            }
        }

        private static string Status(int status)
        {
            return JsonConvert.SerializeObject(new { status });
        }
    }
}
