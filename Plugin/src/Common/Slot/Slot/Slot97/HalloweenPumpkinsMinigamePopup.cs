/*
 * Runs the scatter pick popup for free spins. ConfigurePopupComponents stores the current
 * free-spin count and writes it, with the total win, into the popup texts. When a button is
 * picked, ProcessButtonClick shows that pick's free spins on the button. It then flies a particle
 * from the button to the free-spins counter and writes the new sum into it. ProcessFinishSequence
 * then reveals and dims the other buttons. ProcessButtonClick adds to the _freeSpins value that
 * ConfigurePopupComponents stored, so the configure call has to come first for the counter to show
 * the right sum.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Components.PopupsComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    public class HalloweenPumpkinsMinigamePopup : ScatterMinigamePopup
    {
        private const int FLY_DURATION = 650;
        private const int HIDE_POPUP_DELAY = 3000;
        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dim";
        private const string FLY_STATE = "on";
        private const string OFF_STATE = "off";
        private const string FLY_PARTICAL = "light";
        private const string TOTAL_WIN_TEXT = "total_win";
        private const string FREE_SPINS_TEXT = "fs_txt";
        private const string FLY_SOUND = "fly_sound";

        private int _freeSpins;

        public HalloweenPumpkinsMinigamePopup(IContentManager contentManager, SceneBuilder builder, string scenePath,
            IScatterGameRequestor scatterGameRequest)
            : base(contentManager, builder, scenePath, scatterGameRequest)
        {
        }

        protected override async Task ProcessButtonClick(ScatterResponse result)
        {
            // The pressed button's position in Buttons selects its ScatterInfo, so Buttons must be
            // in the same order as the response's ScatterInfos.
            int freeSpinCount = result.ScatterInfos[Buttons.IndexOf(PressedButton)].FreeSpinCount;
            // A pick worth 5 free spins shows "+5".
            SetObjectText(PressedButton, string.Format("+{0}", freeSpinCount));

            var particle = RootSceneObject.BFSearch<SceneObject>(FLY_PARTICAL);
            var freeSpinsObject = RootSceneObject.BFSearch<SceneObject>(FREE_SPINS_TEXT);

            // First() needs at least one sound object under the fly-sound node, or this throws
            // before any animation starts.
            var sound = RootSceneObject.BFSearch<SceneObject>(FLY_SOUND).FindByType<BaseSoundSceneObject>().First();

            // Awaiting the win state lets the button finish its own animation before the particle
            // sets off.
            await PressedButton.PostStateMachineEventAsync(WIN_STATE);

            // The 10 ms move snaps the particle onto the button before it lights up. Stop before
            // Play restarts the sound from the beginning. The counter is written only once the 650
            // ms flight has ended. _freeSpins is not changed, so with 10 stored and a pick of 5
            // the counter shows the sum 15 for this pick alone.
            var actions = new List<AbstractIntervalAction>
                              {
                                  new MoveToObject(particle, PressedButton).WithInterpolateFunction
                                      (Vector2D.LinearInterpolation).WithDuration(10),
                                  new FuncAction(() => particle.PostStateMachineEvent(FLY_STATE)),
                                  new FuncAction(sound.Stop),
                                  new FuncAction(sound.Play),
                                  new MoveToObject(particle, freeSpinsObject).WithInterpolateFunction(
                                      Vector2D.LinearInterpolation).WithDuration(FLY_DURATION),
                                  new FuncAction(() => particle.PostStateMachineEvent(OFF_STATE)),
                                  new FuncAction(() => SetObjectText(freeSpinsObject,StringFormater.StringSeparatedByCommaFromNumber( _freeSpins + freeSpinCount)))
                              };

            await
                StartActionAsync(new SequenceAction(actions));
        }

        /// <summary>
        /// Each unpicked button gets its own ScatterInfo value and is dimmed, while the picked one
        /// keeps its win state. The popup then stays up for 3 seconds. ScatterInfos needs at least
        /// as many entries as Buttons.
        /// </summary>
        protected override async Task ProcessFinishSequence(ScatterResponse clickResult, int selectedIndex)
        {
            for (var index = 0; index < Buttons.Count; index++)
            {
                if (index != selectedIndex)
                {
                    SetObjectText(Buttons[index], string.Format("+{0}", clickResult.ScatterInfos[index].FreeSpinCount));
                    Buttons[index].PostStateMachineEvent(DIMMED_STATE);
                }
            }
            await GameTimer.Wait(HIDE_POPUP_DELAY);
        }

        public override void ConfigurePopupComponents(Slots.Common.Plugin.Model.SpinResult response)
        {
            _freeSpins = response.freeSpins;
            SetObjectText(RootSceneObject.BFSearch<SceneObject>(FREE_SPINS_TEXT), StringFormater.StringSeparatedByCommaFromNumber(_freeSpins));
            SetObjectText(RootSceneObject.BFSearch<SceneObject>(TOTAL_WIN_TEXT), StringFormater.StringSeparatedByCommaFromNumber(response.freeSpinsAmount));
        }

        /// <summary>
        /// Writes the same text into every TextSceneObject that FindByType returns for the object,
        /// so one node can drive several labels.
        /// </summary>
        private void SetObjectText(SceneObject so, string text)
        {
            foreach (var textSceneObject in so.FindByType<TextSceneObject>())
            {
                textSceneObject.Text = text;
            }
        }
    }
}
