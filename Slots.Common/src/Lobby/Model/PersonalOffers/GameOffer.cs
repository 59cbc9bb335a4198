using System;

namespace Slots.Common.Lobby.Model.PersonalOffers
{
    /// <summary>
    /// A personal offer: a coin pack at a price until its end time.
    /// </summary>
    public class GameOffer
    {
        public ulong coins { get; set; }
        public double cost { get; set; }
        public DateTime endTime { get; set; }
        public string backgroundUrl { get; set; }
        public bool mgapEnabled { get; set; }
    }
}
