/*
 * Customizes slot 43. It shows the free-spin intro popup when free spins come without a scatter,
 * using the "more" variant and the current counter when spins are already running. It chooses the
 * win-line icon while skipping wild ids and any reel column that holds the expanding wild. It also
 * lowers the free-spins music while win lines animate and restores it when they stop.
 */
namespace Plugin.VideoSlot
{
    using System.Collections.Generic;
    using System.Linq;
    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Plugin.Loading;
    using Slots.Common;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;

    public class VideoSlot43 : VideoSlotPlugin
    {
        /// <summary>
        /// Id of the expanding wild; a column containing it anywhere is never used to name the
        /// line's icon.
        /// </summary>
        private const int ExpandapleWildId = 2;

        private readonly int[] wildIconIds = new[] { 2, 14 };

        public VideoSlot43(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(43, gameService, userSettings, gameSession, true)
        {
        }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            // Builds the loading screen with this plugin's package name and a true flag.
            m_loadingScreen = new LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot43(game, commonContentManager);
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // Uses "freespins_more" while free spins already run, otherwise "freespins".
                ShowFreeSpinIntroPopup(action, false, AreFreeSpinsRunning() ? "freespins_more" : "freespins");

                if (AreFreeSpinsRunning() && m_freeSpinsIntroPopupScene != null)
                {
                    // The more-spins label shows the current free-spins counter; a missing label
                    // is skipped.
                    var label = m_freeSpinsIntroPopupScene.FindById<TextSceneObject>("win_more_freespins");

                    if (label != null)
                        label.TextLineRenderer.Text = GetFreeSpinsCounter();

                    // The free-spins music is stopped while the more-spins popup is shown.
                    if (m_freeSpinsSound != null)
                        m_freeSpinsSound.Stop();
                }
            }
            else
            {
                base.OnStartScatter(action);
            }
        }

        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            foreach (var pos in line.icons)
            {
                var x = pos % Slot.ReelsCount;
                var y = pos / Slot.ReelsCount;

                // Collects column x across every row, so the whole column can be checked for the
                // expanding wild.
                var iconReelIds = m_spinResult.viewReels.Select(p => p[x]).ToList();
                var iconId = m_spinResult.viewReels[y][x];

                if (!wildIconIds.Contains(iconId))
                {
                    // With ReelsCount 5, pos 6 gives column 1, row 1; if viewReels[1][1] is 8 and
                    // column 1 has no 2, 8 is returned.
                    if (iconReelIds.All(p => p != ExpandapleWildId))
                    {
                        return iconId;
                    }
                }
            }

            // Falls back to the given icon when every position is wild or lies in a column with
            // the expanding wild.
            return winIconInTheRow;
        }

        protected override void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
        {
            // Lowers the music to a quarter only while free spins run and the result has win
            // lines.
            if (AreFreeSpinsRunning() && m_freeSpinsSound != null && HasWinLines(m_spinResult))
                m_freeSpinsSound.Volume = 0.25f;

            base.OnBeforeLinesAnimation(action);
        }

        protected override void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels)
        {
            // Restores full volume whenever a win-line animation stops.
            if (m_freeSpinsSound != null)
                m_freeSpinsSound.Volume = 1f;

            base.OnWinLineAnimationStoped(icons, resultWinLineIcons, viewReels);
        }

        protected override void PlayFreeSpinsSound()
        {
            CreateAndPlayFreeSpinsSound();
        }
    }
}
