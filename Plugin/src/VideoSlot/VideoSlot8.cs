/*
 * Runs slot machine 8 as a selectable video slot with two additions to the base plugin. While a
 * scatter is being picked, it plays scatter sounds and dims and raises the machine sprite, then
 * restores the sprite when the scatter finishes. On state changes, it tracks how many free spins
 * the session has already announced. When a spin result reports more, it shows a respin popup with
 * the added count and passes the state to the base class only after the popup animations finish.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using System;

namespace Plugin.VideoSlot {
    public class VideoSlot8 : SelectableVideoSlot
    {
        readonly ActionBuilder m_actionBuilder = new ActionBuilder();
        /// <summary>
        /// Sentinel meaning no free-spin total has been recorded for the session yet; OnEnterState
        /// replaces it with the first total it sees.
        /// </summary>
        private const int DEFAULT_CURRENTSESSIONSPINCOUNT = -1;
        private bool isScatterStarted;
        /// <summary>
        /// Free-spin total already shown to the player; a larger totalFreeSpins is treated as newly
        /// awarded respins.
        /// </summary>
        private int currentSessionSpinCount = DEFAULT_CURRENTSESSIONSPINCOUNT;
        /// <summary>
        /// Draw order and color of the machine sprite, saved when the scatter starts and put back
        /// in ScatterFinished.
        /// </summary>
        private int m_currentDrawOrder;
        private Color m_currentColor;
        /// <summary>
        /// Runs the respin popup sequence; kept so Destroy can stop it mid-animation.
        /// </summary>
        ActionActivator m_tooltipActivator;
        private SequenceAction m_respinPopupAction;
        /// <summary>
        /// State entered last, checked so that FreeSpin reached from Respin goes through the count
        /// checks instead of straight to Respin.
        /// </summary>
        private VideoSlotPluginState m_currentState;

        public VideoSlot8(GameService gameService, UserSettings userSettings, GameSession gameSession): base(8, gameService, userSettings , gameSession, false)
        {
            m_isBigBorder = true;
        }

        protected override Slot CreateSlot(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            return new Slot8(game, commonContentManager);
        }

        protected override void FixSlotPositionForIpad(Slot slot){}

        protected override int ScatterIconId
        {
            get
            {
                return 1;
            }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            m_scatterSoundManager = ValvoRix.Infrastructure.Sound.BaseSoundManager.Manager(m_game,
               ValvoRix.Infrastructure.State.StateType.VideoSlot,
               new ValvoRix.Infrastructure.Sound.PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds"));
            m_scatterSoundManager.Play("bg_music", true, false);
            base.OnStartScatterProcessing(action);
            var sprite = m_scene.FindById<SceneObject>(new FastString("machine.sprite"));
            m_currentDrawOrder = sprite.DrawOrder;
            m_currentColor = sprite.Model.Color;
            // Keeps the RGB channels and sets alpha to 200 of 255, so the sprite is partly
            // transparent while drawn at order 40.
            sprite.Model.Color = new Color(m_currentColor.R, m_currentColor.G, m_currentColor.B, 200);
            sprite.DrawOrder = 40;
            isScatterStarted = true;
        }

        protected override void OnSelectScatterSlot(int selected)
        {
            m_scatterSoundManager.Stop("bg_music");
        }

        protected override void OnChooseAnimationStarted()
        {
            // The sound manager is only created in OnStartScatterProcessing, so it is null if this
            // runs before any scatter has started.
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("item", false, false);
            }
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            base.ScatterFinished(sender, e);
            var sprite = m_scene.FindById<SceneObject>(new FastString("machine.sprite"));
            sprite.Model.Color = m_currentColor;
            sprite.DrawOrder = m_currentDrawOrder;
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState == VideoSlotPluginState.Spin && isScatterStarted)
            {
                isScatterStarted = false;
            }

            // Any state other than FreeSpin, or FreeSpin right after Respin, goes through the
            // count checks; entering FreeSpin from any other state goes to Respin.
            if (videoSlotPluginState != VideoSlotPluginState.FreeSpin || m_currentState == VideoSlotPluginState.Respin)
            {
                if (m_spinResult == null)
                {
                    base.OnEnterState(videoSlotPluginState);
                    m_currentState = videoSlotPluginState;
                    return;
                }

                // Example: with 10 spins already shown and a result whose totalFreeSpins is 15, a
                // popup announces the 5 added spins.
                if (currentSessionSpinCount > 0 && m_spinResult.totalFreeSpins > currentSessionSpinCount)
                {
                    Respin(videoSlotPluginState);
                }
                else
                {
                    // First result of a session: record its total without a popup.
                    if (currentSessionSpinCount == DEFAULT_CURRENTSESSIONSPINCOUNT)
                        currentSessionSpinCount = m_spinResult.totalFreeSpins;
                    base.OnEnterState(videoSlotPluginState);
                }
            }
            else
            {
                Respin(videoSlotPluginState);
            }

            m_currentState = videoSlotPluginState;

            // When no free spins remain, the count drops to 0, so the next free-spin entry
            // announces the full total.
            if (m_spinResult.freeSpins == 0)
            {
                currentSessionSpinCount = 0;
            }
        }

        void Respin(VideoSlotPluginState videoSlotPluginState)
        {
            // Spins added since the last announcement; zero or less means nothing new, so the
            // state is passed straight to the base class.
            var countInt = m_spinResult.totalFreeSpins - currentSessionSpinCount;
            if (countInt > 0)
            {
                var sceneBuilder = new SceneBuilder();
                var popupScene = sceneBuilder.BuildScene(m_game, m_contentManager, m_contentManager.Load<SceneResource>("slot/popups/respins/scene.object"));
                popupScene.CenterScene(m_game);
                popupScene.FixSlotCoordinateSystemPosition();
                Scene.AddChild(popupScene);
                var text = popupScene.FindById<TextSceneObject>(new FastString("freespins.text"));
                text.TextLineRenderer.Text = countInt.ToString();
                // Recorded now so the next comparison only counts spins awarded after this popup.
                currentSessionSpinCount = m_spinResult.totalFreeSpins;
                // Appear and hide animation resource names come from the FreespeenMap
                // configuration section; the first animation of each loaded array is used.
                var beforePopupAnimationAppearResourceName = TouchableSlot.Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.FreespeenMap, "beforePopupAnimationAppear");
                var beforePopupAnimationAppearResource = m_contentManager.Load<Animation[]>(beforePopupAnimationAppearResourceName)[0];
                var beforePopupAnimationHideResourceName = TouchableSlot.Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.FreespeenMap, "beforePopupAnimationHide");
                var beforePopupAnimationHideResource = m_contentManager.Load<Animation[]>(beforePopupAnimationHideResourceName)[0];
                var beforePopupAnimation = Utils.BuildAction(popupScene, beforePopupAnimationAppearResource, m_actionBuilder, m_scene.Game);
                beforePopupAnimation.Beginning += () => Utils.SetVisibility(popupScene, true);
                var beforePopupAnimationHideAction = Utils.BuildAction(popupScene, beforePopupAnimationHideResource, m_actionBuilder, m_scene.Game);
                beforePopupAnimationHideAction.Beginning += () => Utils.SetVisibility(popupScene, true);
                // Appear and hide run in order, and entering the state in the base class is
                // deferred until the whole sequence is done.
                m_respinPopupAction = new SequenceAction(beforePopupAnimation, beforePopupAnimationHideAction);
                m_respinPopupAction.Done += () => base.OnEnterState(videoSlotPluginState);

                m_tooltipActivator = new ActionActivator(m_game);
                m_tooltipActivator.Action = m_respinPopupAction;
                m_tooltipActivator.Start(); 
            }
            else
            {
                base.OnEnterState(videoSlotPluginState);
            }
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A SCATTER FOR COINS";
        }


        public override void Destroy()
        {
            // Only a started activator is stopped; it stays null until the first respin popup.
            if (m_tooltipActivator != null && m_tooltipActivator.Started)
                m_tooltipActivator.Stop();

            base.Destroy();
        }
    }
}
