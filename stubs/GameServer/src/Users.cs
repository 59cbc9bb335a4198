// Game server stand-in (see Server): the players the server knows and their sessions, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>
    /// The players the server knows, found by the guid they log in with, and their sessions. Kept
    /// in memory for the life of the server.
    /// </summary>
    public class Users
    {
        public const long StartingCoins = 100000;

        private readonly Dictionary<string, User> _byGuid = new Dictionary<string, User>();
        private readonly Dictionary<string, User> _bySession = new Dictionary<string, User>();
        private readonly HashSet<string> _restoredAway = new HashSet<string>();
        private long _lastId;

        /// <summary>
        /// Finds the user of the guid, or creates one with the starting coins; either way opens a
        /// new session, which ends the user's earlier one.
        /// </summary>
        public User Login(string guid, out bool created)
        {
            User user;
            created = !_byGuid.TryGetValue(guid, out user);
            if (created)
            {
                _lastId++;
                user = new User
                {
                    Id = _lastId,
                    SnId = "guest" + _lastId,
                    FirstName = "Player",
                    LastName = _lastId.ToString(),
                    Balance = StartingCoins
                };
                _byGuid[guid] = user;
            }
            user.SessionId = Guid.NewGuid().ToString("N");
            _bySession[user.SessionId] = user;
            return user;
        }

        /// <summary>
        /// The user the guid logs in to, or null.
        /// </summary>
        public User ByGuid(string guid)
        {
            User user;
            return guid != null && _byGuid.TryGetValue(guid, out user) ? user : null;
        }

        /// <summary>
        /// From now on the guid logs in to the user.
        /// </summary>
        public void Link(string guid, User user)
        {
            _byGuid[guid] = user;
        }

        /// <summary>
        /// Every user (a merged guid leads to the user it joined).
        /// </summary>
        public IEnumerable<User> All
        {
            get { return _byGuid.Values.Distinct(); }
        }

        /// <summary>
        /// The users of the social ids (all users when none are given), richest first.
        /// </summary>
        public IEnumerable<User> HighScores(string[] snIds)
        {
            return All
                .Where(u => snIds == null || snIds.Length == 0 || snIds.Contains(u.SnId))
                .OrderByDescending(u => u.Balance);
        }

        /// <summary>
        /// The device of the user now logs in to the restored account; that account's open session
        /// is refused from now on as restored on another device.
        /// </summary>
        public void Restore(User user, User restored)
        {
            foreach (var guid in _byGuid.Where(pair => pair.Value == user).Select(pair => pair.Key).ToList())
            {
                _byGuid[guid] = restored;
            }
            if (restored.SessionId != null)
            {
                _restoredAway.Add(restored.SessionId);
            }
        }

        public void Logout(User user)
        {
            user.SessionId = null;
        }

        /// <summary>
        /// The user of an open session; a session replaced by a later login, or one never given,
        /// is refused with the codes the app knows.
        /// </summary>
        public User BySession(string sessionId, long userId)
        {
            User user;
            if (sessionId != null && _restoredAway.Contains(sessionId))
            {
                throw new ServerError(ServerError.AccountRestored, "the account was restored on another device");
            }
            if (sessionId == null || !_bySession.TryGetValue(sessionId, out user) || user.Id != userId || user.SessionId == null)
            {
                throw new ServerError(ServerError.SessionExpired, "no such session");
            }
            if (user.SessionId != sessionId)
            {
                throw new ServerError(ServerError.SessionTaken, "the user logged in again elsewhere");
            }
            return user;
        }
    }
}
