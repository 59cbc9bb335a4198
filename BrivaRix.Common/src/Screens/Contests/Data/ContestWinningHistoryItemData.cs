/*
 * Describes one past contest win: the history DTO, a lazily created machine button and an optional
 * share action. Sharing counts as enabled whenever Share is non-null, so passing null to the
 * constructor turns it off.
 */
namespace BrivaRix.Common.Screens.Contests.Data
{
    using System;

    using Evtero.SceneV2.Widgets;

    using Slots.Common.Lobby.Model.Contests.Response;

    public class ContestWinningHistoryItemData
    {
        private readonly Lazy<Button> _lazyButton;

        public System.Action Share;

        public WinningHistoryItemDto Dto { get; set; }

        public Button MachineButton { get { return _lazyButton.Value; } }

        public bool IsSharingEnabled { get { return Share != null; } }

        public ContestWinningHistoryItemData(WinningHistoryItemDto dto, Lazy<Button> button, System.Action share)
        {
            Dto = dto;
            _lazyButton = button;
            Share = share;
        }
    }
}
