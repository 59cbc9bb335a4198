/*
 * Configures selectable video slot 30. It builds a Slot30, replaces the scatter placeholder with a
 * half-faded dim object, uses scatter icon id 13 and its own pick prompt, and plays its own music
 * during the pick. Spins that award free spins without a scatter skip the pick and show the
 * free-spin intro instead. A line's paying icon is found by skipping the two wild ids.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.VideoSlot
{
    public class VideoSlot30 : SelectableVideoSlot
    {
        /// <summary>
        /// Icon ids treated as wilds when looking for a line's paying icon.
        /// </summary>
        private const int WildX1Id = 2;
        private const int WildX3Id = 3;
        public VideoSlot30(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(30, gameService, userSettings, gameSession, true)
        {
            // Presets a cheat value for the next spin request from construction on.
            m_cheatOnNextSpin = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.JacksonAllWildCards;
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A LIMBO";
        }

        /// <summary>
        /// Walks the line's icon positions, which are flattened row by row, and returns the first
        /// non-wild icon; e.g. with 5 reels, position 7 maps to row 1, reel 2. If every icon is
        /// wild, the given fallback is returned.
        /// </summary>
        protected override int FindIndexOfIcon(Slots.Common.Plugin.Model.WinLineResult line, int winIconInTheRow)
        {
            var reels = m_spinResult.viewReels;
            foreach (var icon in line.icons)
            {
                var reel = icon % Slot.ReelsCount;
                var row = icon / Slot.ReelsCount;
                var newIcon = reels[row][reel];
                if (newIcon != WildX1Id && newIcon != WildX3Id)
                {
                    return newIcon;
                }
            }

            return winIconInTheRow;
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // Needs the slot scene, so it runs after base.Create; the object stays hidden until
            // the scatter pick uses it.
            m_scatterObj = CreateScatterDimObject();
            Utils.SetVisibility(m_scatterObj, false);
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot30(game, commonContentManager);
        }

        protected override int ScatterIconId
        {
            get
            {
                return 13;
            }
        }


        /// <summary>
        /// Loads a scatter sound manager from the common package and starts looping background
        /// music before the base processing; with a null manager there is simply no music.
        /// </summary>
        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            var packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.VideoSlot, packageInfo);
            if (m_scatterSoundManager != null)
                m_scatterSoundManager.Play("bg_music",true, false);
            base.OnStartScatterProcessing(action);
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        /// <summary>
        /// Switches from the looping music to the one-shot scatter sound when the choose animation
        /// starts.
        /// </summary>
        protected override void OnChooseAnimationStarted()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Stop("bg_music");
                m_scatterSoundManager.Play("scatter", false, false);
            }
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // The intro popup uses the add-on state while free spins are already running.
                ShowFreeSpinIntroPopup(action, false, AreFreeSpinsRunning() ? "freespins_add" : "freespins");
            }
            else
            {
                base.OnStartScatter(action);
            }
        }

        /// <summary>
        /// Replaces the scene's scatter placeholder with a 0.5 fade object at the same draw order
        /// under the same parent; afterwards the placeholder is no longer in the scene.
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
