/*
 * Holds one row of the friends or leaderboard list: id, place, level, name and gift state. The
 * avatar URI is computed on demand by the function given at construction, for whatever size is
 * requested.
 */
using System;
using Evtero;

namespace BrivaRix.Common.Stages.Lobby.Friends
{
    public class ScoreboardEntryData
    {
        private readonly Func<Size, string> _avatarUriFunc;

        public ScoreboardEntryData(Func<Size, string> avatarUriFunc)
        {
            _avatarUriFunc = avatarUriFunc;
        }

        public string GetAvatarUri(Size size)
        {
            return _avatarUriFunc(size);
        }
        public string Id { get; set; }
        public int Place { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public GiftState GiftStatus { get; set; }
        public override string ToString()
        {
            return $"ScoreboardEntryData(Name: {Name}, Place: {Place}, Level: {Level})";
        }

        /// <summary>
        /// FriendsSubStage uses SentSpins and SentCoins briefly after a send, and SentGiftEarlier
        /// for friends who already received a gift.
        /// </summary>
        public enum GiftState
        {
            None,
            SentSpins,
            SentCoins,
            SentGiftEarlier
        }
    }
}
