/*
 * Describes one leaderboard row: name, points, prize, rank, whether it is the current player, and
 * a built-in avatar index. It also tracks whether the row is expanded, and raises OpenedChanged
 * with itself as the argument when SetOpened changes that state.
 */
namespace BrivaRix.Common.Screens.Contests.Data
{
    using System;

    using Evtero;

    public class ContestRankItemData
    {
        private readonly Func<Size, string> _avatarUriFunc;

        /// <summary>
        /// Starts with an empty handler, so SetOpened can raise the event without a null check.
        /// </summary>
        public event Action<ContestRankItemData> OpenedChanged = delegate { };

        public ContestRankItemData(string name, long points, long prize, int rank, Func<Size, string> avatarUriFunc, bool isPlayer, bool isSa, int builtinAvatarIndex)
        {
            _avatarUriFunc = avatarUriFunc;
            // The current player in standalone mode is shown as "Me"; every other row keeps the
            // given name.
            Name = isPlayer && isSa ? "Me" : name;
            Points = points;
            Prize = prize;
            Rank = rank;
            IsPlayer = isPlayer;
            IsStandalonePlayer = isSa;
            BuiltinAvatarIndex = builtinAvatarIndex;
        }

        /// <summary>
        /// Assigning IsOpened directly does not raise OpenedChanged; only SetOpened notifies.
        /// </summary>
        public bool IsOpened { get; set; }

        public void SetOpened(bool opened)
        {
            if (IsOpened != opened)
            {
                IsOpened = opened;
                OpenedChanged(this);
            }
        }

        public string Name { get; private set; }

        public long Points { get; private set; }

        public long Prize { get; private set; }

        public int Rank { get; private set; }       

        public string GetAvatarUri(Size size)
        {
            if (IsStandalonePlayer)
            {
                return null;
            }

            return _avatarUriFunc(size);
        }

        public bool IsPlayer { get; private set; }

        public bool IsStandalonePlayer { get; private set; }

        public int BuiltinAvatarIndex { get; set; }
    }
}
