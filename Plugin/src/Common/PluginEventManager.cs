using System;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common
{
    /// <summary>
    /// Проигрывание монет за линию
    /// </summary>
    public class FiveInRowGainedEventArgs : EventArgs
    {
        /// <summary>
        /// Количество монет
        /// </summary>
        public long Coins { get; set; }

        /// <summary>
        /// Id игрового автомата
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Id иконки
        /// </summary>
        public int IconId { get; set; }

        /// <summary>
        /// SceneObj иконки
        /// </summary>
        public SpriteSceneObject IconSceneObject { get; set; }
    }

    /// <summary>
    /// Unlike FiveInRowGainedEventArgs, the values here are fixed at construction and cannot be
    /// changed by handlers.
    /// </summary>
    public class GiftsFreeSpinsEventArgs : EventArgs
    {
        public long CountFreeSpins { get; private set; }

        /// <summary>
        /// Tells handlers whether the gift free spins are being played now.
        /// </summary>
        public bool IsPlayedNowGiftsFreeSpins { get; private set; }

        public GiftsFreeSpinsEventArgs(long countFreeSpins, bool isPlayedNowGiftsFreeSpins)
        {
            CountFreeSpins = countFreeSpins;
            IsPlayedNowGiftsFreeSpins = isPlayedNowGiftsFreeSpins;
        }
    }
}
