/*
 * Holds one top-3 leaderboard entry: rank, name, score, prize, built-in avatar index and
 * standalone flag, with avatar URIs produced on demand by a size-based function.
 */
namespace BrivaRix.Common.Screens.Contests.Data
{
    using System;

    using Evtero;

    public class ContestTop3ItemData
    {
        private readonly Func<Size, string> _getAvatarUriFunc;

        public int Rank { get; private set; }

        public string Name { get; private set; }

        public double Score { get; private set; }

        public double Prize { get; private set; }

        public int BultinAvatarIndex { get; private set; }

        public bool IsStandalonePlayer { get; set; }

        /// <summary>
        /// Calls the constructor's function on every request, including for standalone players.
        /// </summary>
        public string GetAvatarUri(Size size)
        {
            return _getAvatarUriFunc(size);
        }

        public ContestTop3ItemData(int rank, string name, double score, double prize, Func<Size, string> getAvatarUriFunc, bool isSaPlayer, int builtinAvatarIndex)
        {
            _getAvatarUriFunc = getAvatarUriFunc;
            Rank = rank;
            Name = name;
            Score = score;
            Prize = prize;
            BultinAvatarIndex = builtinAvatarIndex;
            IsStandalonePlayer = isSaPlayer;
        }
    }
}
