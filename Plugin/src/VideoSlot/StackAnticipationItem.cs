/*
 * Anticipation item for stacked symbols that decides per reel whether to highlight and whether the
 * last anticipation reel gets the speed-up flag. VerifyResult runs the base check, widens it,
 * stores IsAnticipation and then fills scatterMap and speedUpLastReel from the spin's visible
 * reels; Play and GetAnticipationFlagValue read those values, so VerifyResult has to run first for
 * each spin. Reels that Play declines to highlight are counted, and any such count stops the
 * anticipation.
 */
namespace Plugin.VideoSlot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Slots.Common;
    using Slots.Common.Plugin.Model;

    public class StackAnticipationItem : AnticipationItem
    {
        #region Fields
        /// <summary>
        /// Per anticipation reel, whether its visible column shows the current anticipation icon; 3
        /// is only the starting capacity.
        /// </summary>
        private readonly Dictionary<int, bool> scatterMap = new Dictionary<int, bool>(3);

        private bool speedUpLastReel;
        #endregion Fields

        #region Constructors

        public StackAnticipationItem(Windows.Plugins.Plugin.PluginConfiguration configuration, SlotsGame game, IContentManager manager, SceneObject scene, int anticipationKey, int reelsCount = 5, List<AbstractAction> anticipationActions = null)
            : base(configuration, game, manager, scene, anticipationKey, reelsCount, anticipationActions)
        {
        }
        
        #endregion Constructors

        #region Methods

        private bool ReelShouldBeHighlighted(int reelIndex)
        {
            if (reelIndex < LastReelIndex)
            {
                return true;
            }

            // Example with a minimum of 3: reels before the last always pass; on the last reel, 2
            // win icons pass only if its column has the icon, while 3 or more pass anyway.
            if (reelIndex == LastReelIndex && winIconCount > 1 && winIconCount < m_anticipationMinIconCount)
            {
                if (scatterMap.ContainsKey(reelIndex) && scatterMap[reelIndex])
                {
                    return true;
                }
            }

            return winIconCount >= m_anticipationMinIconCount;
        }

        public override bool VerifyResult(SpinResult result)
        {
            var hasAnticipation = base.VerifyResult(result);
            // Even when the base check fails, one win icon is enough if the first anticipation
            // reel lies before the last one.
            if (!hasAnticipation && winIconCount > 0)
            {
                if (FirstAnticipationReelIndex < LastReelIndex)
                {
                    hasAnticipation = true;
                }
            }

            IsAnticipation = hasAnticipation;

            SetSpeedUpLastReelFlag(result);

            return hasAnticipation;
        }

        protected override int GetMinWinnigIconCount()
        {
            return m_anticipationMinIconCount;
        }

        private void SetSpeedUpLastReelFlag(SpinResult result)
        {
            var viewReels = result.viewReels;
            speedUpLastReel = true;
            foreach (var index in AnticipationIndexes)
            {
                var anticipationReel = new List<int>(AnticipationIndexes.Count);
                // viewReels is indexed row first, so each reel's column is gathered across
                // Slot.IconsCount rows.
                for (int j = 0; j < Slot.IconsCount; j++)
                {
                    var row = viewReels[j];
                    anticipationReel.Add(row[index]);
                }

                scatterMap[index] = anticipationReel.Any(p => p == m_currentAnticipationIconId);
            }

            // The flag stays true only if every anticipation reel other than the last shows the
            // icon; the loop stops at the first one that does not.
            foreach (var index in scatterMap.Keys)
            {
                if (index != LastReelIndex)
                {
                    speedUpLastReel &= scatterMap[index];
                }

                if (!speedUpLastReel)
                {
                    return;
                }
            }
        }

        public override void Play(int reelIndex, ReelSceneObject reelsSceneObject, int yReelIndex = 1)
        {
            if (!IsAnticipation)
            {
                return;
            }

            if (ReelShouldBeHighlighted(reelIndex))
            {
                if (reelsSceneObject.DisplayedIcons.Any(di => di == m_currentAnticipationIconId))
                {
                    HighlightReel(reelIndex, yReelIndex);
                }
            }
            else
            {
                // A reel not meant for highlight counts as a failure, which makes
                // AnticipationShouldBeStopped true.
                failAnticipationReelsCount++;
            }
        }

        public bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
        {
            // The second argument is unused; only the last anticipation reel can report true.
            return reelIndex == LastReelIndex && speedUpLastReel;
        }
        #endregion Methods

        #region Properties
        private int LastReelIndex
        {
            // LINQ Max throws on an empty AnticipationIndexes list.
            get { return AnticipationIndexes.Max(); }
        }

        protected override bool AnticipationShouldBeStopped
        {
            get { return failAnticipationReelsCount > 0; }
        }
        #endregion Properties
    }
}
