/*
 * Touchable slot with the initial video on, the last video kept, selected text hidden and no win
 * line treated as a free-spin line; it also remaps icons to selection indexes.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Content;
    using Slots.Common;
    using Slots.Common.Plugin.Model;

    public class Slot6 : TouchableSlot
    {
        public Slot6(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
        }

        protected override int GetSelection(WinLineResult resultWinLine, int iconIndex)
        {
            var icon = resultWinLine.icons[iconIndex];
            // Integer halving shifted by one from icon 5 on: icons 4, 5 and 6 map to 2, 3 and 4.
            if (icon >= 5)
            {
                return icon / 2 + 1;
            }

            return icon / 2;
        }
        protected override bool IsNeedInitialVideo()
        {
            return true;
        }

        protected override bool IsNeedHideLastVideo()
        {
            return false;
        }

        protected override bool IsNeedToHideSelectedText()
        {
            return true;
        }

        public override bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
        {
            return false;
        }
    }
}
