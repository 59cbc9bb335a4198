/*
 * Selectable slot 41 builds a Slot41 and its own loading screen, replaces the scatter placeholder
 * with a half-faded dim object, and uses scatter icon id 3 with a lane-picking prompt. During the
 * pick a one-shot initial sound and a looping choose sound play. When the choose animation starts,
 * the loop stops and click and win sounds play. Free spins without a scatter skip the pick and
 * show a dimmed free-spin intro.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Plugin.Loading;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.VideoSlot
{
    public class VideoSlot41 : SelectableVideoSlot
    {
        public VideoSlot41(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(41, gameService, userSettings, gameSession,true)
        {
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A LANE";
        }
        

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // Needs the slot scene, so it runs after base.Create; the object stays hidden until
            // the pick uses it.
            m_scatterObj = CreateScatterDimObject();
            Utils.SetVisibility(m_scatterObj, false);
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot41(game, commonContentManager);
        }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            // Replaces the default loading screen with one built from this game's package name.
            m_loadingScreen = new LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }
        protected override int ScatterIconId
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Sound names looked up in the scatter sound package.
        /// </summary>
        private static class ScatterSounds
        {
            public const string INITIAL = "scatter_initial";
            public const string CHOOSE = "scatter_choose";
            public const string WIN = "scatter_win";
            public const string CLICK = "scatter_click";
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // Dimmed intro; the add-on state is used while free spins are already running.
                ShowFreeSpinIntroPopup(action, true, AreFreeSpinsRunning() ? "freespins_add" : "freespins");
            }
            else
            {
                base.OnStartScatter(action);
            }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            var packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.VideoSlot, packageInfo);
            // With a null manager the sounds are skipped, but the base processing still runs.
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play(ScatterSounds.INITIAL,false,false);
                m_scatterSoundManager.Play(ScatterSounds.CHOOSE, true, false);
            }
            base.OnStartScatterProcessing(action);
        }

        protected override void OnChooseAnimationStarted()
        {
            // Stops the choose loop, then plays the click and win one-shots together.
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Stop(ScatterSounds.CHOOSE);
                m_scatterSoundManager.Play(ScatterSounds.CLICK, false, false);
                m_scatterSoundManager.Play(ScatterSounds.WIN, false, false);
            }
        }

        /// <summary>
        /// Removes the placeholder and puts a 0.5 fade object with its draw order under the same
        /// parent.
        /// </summary>
        private SceneObject CreateScatterDimObject()
        {
            var parent = m_slot.Scene.FindById<SceneObject>("scatter.placeholder");
            var res = new FadeSceneObject(m_game, m_contentManager, 0.5f)
            {
                Id = "loadingSprite.spr",
                DrawOrder = parent.DrawOrder
            };
            parent.SceneParent.AddChild(res);
            parent.SceneParent.RemoveChild(parent);
            return res;
        }        
    }
}
