/*
 * Customizes slot 6, which has a selectable scatter game with id 1. A mini-game sound manager is
 * created when scatter processing starts. It plays bg_music once, plays "item" for each choose
 * animation, and on scatter finish swaps bg_music for "scatter_finish" before the base finish
 * runs. The slot is left unmoved on iPad, and icon URIs remap the lowest ids.
 */
namespace Plugin.VideoSlot
{
    using System;

    using Evtero.Content;

    using Slots.Common;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Plugin;
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;

    public class VideoSlot6 : SelectableVideoSlot
    {
        private const int ICON_ID_SCATTER = 1;

        public VideoSlot6(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(6, gameService, userSettings, gameSession, false)
        {
        }

        protected override int ScatterIconId { get { return ICON_ID_SCATTER; } }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot6(game, commonContentManager);
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            //Do not move this slot
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame,
                                                             new PackageInfo(this.GetGameCommonPacakgeName() + ".zip",
                                                                             "slot/scatter/sounds"));
            // Plays once, unlike slot 48, where the same music loops.
            m_scatterSoundManager.Play("bg_music", loop: false);
            base.OnStartScatterProcessing(action);
        }

        protected override void OnSelectScatterSlot(int selected)
        {
            //do not play sounds here
        }

        protected override void OnChooseAnimationStarted()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("item", loop: false);
            }
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            // Relies on m_scatterSoundManager having been set in OnStartScatterProcessing.
            m_scatterSoundManager.Stop("bg_music");
            m_scatterSoundManager.Play("scatter_finish", loop: false);
            base.ScatterFinished(sender, e);
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A SHUTTER";
        }
        public override Uri GetIconUri(int iconId)
        {
            // Ids below 2 are shifted up by one before formatting with m_iconUrlPattern and
            // m_subGameId: 0 becomes 1, 1 becomes 2, and 2 stays 2.
            return new Uri(String.Format(m_iconUrlPattern, m_subGameId, iconId < 2 ? iconId + 1 : iconId));
        }
    }
}
