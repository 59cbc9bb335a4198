/*
 * Scatter choice popup whose buttons stay untouchable until the welcome animation finishes.
 * Picking one reveals its free-spin result and plays the win states and a gorilla animation. It
 * then reveals and dims every other choice and reports the selection through Finished. The state
 * names it posts are built from each choice's Id, or from 0 for bonus choices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.ScatterGameSelector;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysScatterPopup : Plugin.Common.Slot.ScatterGameSelector.AbstractScatterPopup
    {
        private const int SHOW_GORILLA_DELAY = 500;
        private const int SHOW_SELECTED_ITEM_DURATION = 500;

        private const string TEXT_PATTERN = "result";
        private const string TEXT_OJECT_PATTERN = "text_{0}";
        private const string TEXT_OJECT_WIN_STATE_PATTERN = "win_{0}";
        private const string GORILLA_PATTERN = "gorilla";
        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dimmed";
        private const string ITEM_SOUND_PATTERN = "item_sound";

        public WildMonkeysScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, IContentManager contentManager, 
            Evtero.Scene.SceneBuilder builder, long totalBet, Plugin.Common.Slot.ScatterGameSelector.ScatterPopupConfigurationDto dto)
            : base(scatterGameRequest,  contentManager, builder, totalBet, dto)
        {
            // Relies on _buttons being set by the base constructor. The handler unhooks itself
            // after its first run, so the buttons are enabled once; it is declared as null first
            // so the delegate can refer to itself.
            SetTouchable(false);
            AbstractState animState = Scene.BFSearch<SceneObject>(new FastString("welcome")).StateMachine.FindStateById(new FastString("anim"));
            System.Action animDoneAction = null;
            animDoneAction =
                delegate
                {
                    SetTouchable(true);
                    animState.EnterAction.Done -= animDoneAction;
                };

            animState.EnterAction.Done += animDoneAction;
        }

        protected override async Task OnButtonSelected(int index)
        {
            // The base handler runs first, and _gameSelected is read only after it completes.
            await base.OnButtonSelected(index);

            // Text objects are found by index as "text_0", "text_1" and so on, one per button, so
            // their indexes line up with _buttons and ScatterInfos.
            List<SceneObject> textObjs = new List<SceneObject>(_buttons.Length);

            for (int i = 0; i < _buttons.Length; i++)
            {
                textObjs.Add(Scene.BFSearch<SceneObject>(new FastString(string.Format(TEXT_OJECT_PATTERN, i))));
            }

            Button selectedButton = _buttons[index];
            // Every "result" text under the selected choice shows the selected free spin count.
            SetText(textObjs[index].FindAllById<TextSceneObject>(new FastString(TEXT_PATTERN)), _gameSelected.SelectedInfo.FreeSpinCount.ToCommaSeparatedString()); 
            textObjs[index].PostStateMachineEvent(GetTextWinState(_gameSelected.SelectedInfo));
            selectedButton.PostStateMachineEvent(WIN_STATE);
            Scene.BFSearch<SceneObject>(new FastString(ITEM_SOUND_PATTERN)).PostStateMachineEvent(WIN_STATE);

            // Timeline: 500 ms after the win states, the gorilla's win state is awaited, then
            // another 500 ms pass before the other choices are revealed.
            await GameTimer.Wait(SHOW_GORILLA_DELAY);
            await Scene.BFSearch<SceneObject>(new FastString(GORILLA_PATTERN)).PostStateMachineEventAsync(WIN_STATE);
            await GameTimer.Wait(SHOW_SELECTED_ITEM_DURATION);

            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i == index)
                {
                    continue;
                }

                // Unselected choices read ScatterInfos at the button's index, so it needs at least
                // as many entries as there are buttons.
                SetText(textObjs[i].FindAllById<TextSceneObject>(new FastString(TEXT_PATTERN)), _gameSelected.ScatterInfos[i].FreeSpinCount.ToCommaSeparatedString());
                _buttons[i].PostStateMachineEvent(DIMMED_STATE);
                textObjs[i].PostStateMachineEvent(GetLoseState(_gameSelected.ScatterInfos[i]));
            }

            // Gives the dimmed choices time on screen before the result is handed on.
            await GameTimer.Wait(SHOW_UNSELECTED_ITEM_DURATION);

            Finished(_gameSelected);
        }

        private FastString GetLoseState(ScatterInfo scatterInfo)
        {
            // For example, a non-bonus choice with Id 3 gets "dimmed_3" and a bonus choice gets
            // "dimmed_0".
            return new FastString(string.Format("{0}_{1}", DIMMED_STATE, scatterInfo.Bonus ? 0 : scatterInfo.Id));
        }

        private FastString GetTextWinState(ScatterInfo selectedInfo)
        {
            // Bonus choices share the state "win_0"; the others use "win_" plus their Id.
            if (selectedInfo.Bonus)
            {
                return new FastString(string.Format(TEXT_OJECT_WIN_STATE_PATTERN, 0));
            }

            return new FastString(string.Format(TEXT_OJECT_WIN_STATE_PATTERN, selectedInfo.Id));
        }

        private void SetText(List<TextSceneObject> textObjects, string text)
        {
            foreach (TextSceneObject textObject in textObjects)
            {
                textObject.Text = text;
            }
        }

        private void SetTouchable(bool isTouchable)
        {
            foreach (Button button in _buttons)
            {
                button.IsTouchable = isTouchable;
            }
        }
    }
}
