/*
 * Pairs a contest the player has entered with the button for its machine. The button comes from a
 * Lazy, so it is built on the first read of MachineButton and reused after that.
 */
namespace BrivaRix.Common.Screens.Contests.Data
{
    using System;

    using Evtero;
    using Evtero.SceneV2.Widgets;

    using BrivaRix.Common.Managers.Contests;

    using EnvolvedContest = BrivaRix.Common.Managers.Contests.EnvolvedContest;

    public class ContestRunningItemData
    {
        private readonly Lazy<Button> _lazyButton;

        public EnvolvedContest Info { get; private set; }

        public Button MachineButton
        {
            get
            {
                return _lazyButton.Value;
            }
        }

        public ContestRunningItemData(EnvolvedContest info, Lazy<Button> button)
        {
            _lazyButton = button;
            Info = info;
        }
    }
}
