/*
 * Configures slot machine 0x17 on the selectable video slot base. Create hides "freespins_blur",
 * and CreateSlot builds a Slot23 whose scatter animation start plays "scatter_icon" as a
 * non-streamed sound. Destroy unhooks those handlers. When a scatter finishes, the result popup's
 * "formula_text" gets a win breakdown chosen from the number of possible wins, and a looping
 * result track starts. Removing the popup stops that loop and moves straight to Idle, without the
 * end sound machine 0x16 plays.
 */
namespace Plugin.VideoSlot
{
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.AudioPlayers;
    using Evtero.Scene;
    using Plugin.Common;
    using Slots.Common;
    using System;

    /// <summary>
    /// Slot machine 0x17. Scatter is icon 13. The result popup shows the win split into a
    /// multiplier times a base amount.
    /// </summary>
    public class VideoSlot23 : SelectableVideoSlot
    {
        public VideoSlot23(Slots.Common.Plugin.GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, Slots.Common.GameSession gameSession) : 
            base(0x17, gameService, userSettings, gameSession, false)
        {
        }

        public override void Create(Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            this.m_scatterObj = base.Scene.FindById<SceneObject>("freespins_blur");
            // This is hidden once at creation. Later visibility is left to the base class.
            Utils.SetVisibility(this.m_scatterObj, false);
        }

        protected override Slot CreateSlot(Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            Slot23 slot = new Slot23(game, commonContentManager);
            slot.ScatterAnimationStarted += new Action(this.OnScatterAnimationStarted);
            // Both handlers are removed in Destroy, through delegates built from the same methods.
            slot.ScatterAnimationFinished += new Action(this.OnScatterAnimationFinished);
            return slot;
        }

        protected override bool NeedsScatterInfoBorder()
        {
            return false;
        }

        protected override string GetScatterInfoText()
        {
            return "";
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void OnChooseAnimationStarted()
        {
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
            // The manager is rebuilt on each scatter from "slot/sounds" in the common package,
            // before the base processing uses it.
            this.m_scatterSoundManager = BaseSoundManager.Manager(this.m_game, StateType.VideoSlot, packageInfo);
            base.OnStartScatterProcessing(action);
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            // The call is forwarded to the slot only after it exists, so a Pause before CreateSlot
            // affects only the base.
            if (this.m_slot != null)
            {
                ((Slot23) this.m_slot).Pause(pause);
            }
        }

        /// <summary>
        /// The multiplier follows the count of possible wins: 3 gives 6, 4 gives 12, 5 gives 18.
        /// Any other count hides the formula. For example, a 1800 win with 4 entries shows "1,800 =
        /// 12 x 150".
        /// </summary>
        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            base.ScatterFinished(sender, e);
            // The text object is looked up in m_popupScene after the base handler has run.
            TextSceneObject formulaText = this.m_popupScene.FindById<TextSceneObject>("formula_text");
            int multiplier = 0;
            // A null possibleWins list leaves multiplier at 0, so the formula is hidden.
            if (e.Response.possibleWins != null)
            {
                int count = e.Response.possibleWins.Count;
                if (count == 3)
                {
                    multiplier = 6;
                }
                else if (count == 4)
                {
                    multiplier = 12;
                }
                else if (count == 5)
                {
                    // 0x12 is 18, the multiplier for five entries.
                    multiplier = 0x12;
                }
            }
            // multiplier is zero only when the count has no mapping, so the division below never
            // divides by zero.
            if (multiplier == 0)
            {
                Utils.SetVisibility(formulaText, false);
            }
            else
            {
                // For example, a 900 win with five entries gives multiplier 18 and the text "900 =
                // 18 x 50". The multiplier itself is added to the string as a plain number.
                formulaText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount) + " = " + multiplier + " x " + StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount / multiplier);
            }
            if (this.m_soundManager != null)
            {
                // The second argument makes this loop until OnScatterPopupRemoved stops it.
                this.m_soundManager.PlayStreamedSound("free_spins_result_bg", true);
            }
        }

        /// <summary>
        /// Stops the result loop and returns to Idle either way.
        /// </summary>
        protected override void OnScatterPopupRemoved()
        {
            if (this.m_soundManager != null)
            {
                // Unlike machine 0x16, no closing sound is played, so the switch to Idle is
                // requested right away.
                this.m_soundManager.StopStreamedSound("free_spins_result_bg");
                this.SwitchToStatePending(VideoSlotPluginState.Idle);
            }
            else
            {
                // Without a sound manager there is no loop to stop, but the same Idle switch is
                // still requested.
                base.SwitchToStatePending(VideoSlotPluginState.Idle);
            }
        }

        private void OnScatterAnimationStarted()
        {
            if (this.m_soundManager != null)
            {
                // This uses PlaySound rather than the streamed API used for the other sounds in
                // this class.
                this.m_soundManager.PlaySound("scatter_icon", false);
            }
        }

        private void OnScatterAnimationFinished()
        {
        }

        public override void Destroy()
        {
            // The delegates are built from the same instance methods, so they compare equal to the
            // ones added in CreateSlot, and removing them unhooks those handlers.
            if (this.m_slot != null)
            {
                ((Slot23) this.m_slot).ScatterAnimationStarted -= new Action(this.OnScatterAnimationStarted);
                ((Slot23) this.m_slot).ScatterAnimationFinished -= new Action(this.OnScatterAnimationFinished);
            }
            base.Destroy();
        }

        protected override int ScatterIconId
        {
            get
            {
                // Icon 13 is the scatter symbol for this machine.
                return 13;
            }
        }
    }
}
