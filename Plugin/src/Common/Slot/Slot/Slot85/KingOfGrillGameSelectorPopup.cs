/*
 * Runs the scatter pick popup. The constructor caches, for each button, its skin, its text panel
 * and that panel's win and lose texts, plus the animated character and its sound node. It also
 * hooks the character's cycle and repeat states so each one starts a random sound clip. When a
 * button is picked, the base handler runs first and the hooks are removed. The chosen item then
 * reveals its result from _gameSelected. After a wait, every other item reveals its prize dimmed.
 * A coin result finishes the popup; any other type shows the start button.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Plugin.Common.Slot.ScatterGameSelector;

namespace Plugin.Common.Slot.Slot.Slot85
{
    class KingOfGrillGameSelectorPopup : AbstractScatterPopup
    {
        private readonly Random _random = new Random();
        private readonly SceneObject[] _skins;
        private readonly SceneObject[] _loseTexts;
        private readonly SceneObject[] _winTexts;
        private readonly SceneObject[] _additionObjects;
        private const string ITEM_STATE = "win_{0}";
        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dimmed";
        private const string TEXT_ITEM = "text";

        private readonly SceneObject _hank;
        private readonly SceneObject _hankSound;
        private readonly AbstractIntervalAction _cylcleAction1;
        private readonly AbstractIntervalAction _cylcleAction2;
        public KingOfGrillGameSelectorPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, 
                                            Evtero.Content.IContentManager contentManager, 
                                            SceneBuilder builder,
                                            long totalBet,
                                            ScatterPopupConfigurationDto dto)
            : base(scatterGameRequest, contentManager, builder, totalBet, dto)
        {
            _skins = new SceneObject[dto.ButtonCount];
            _loseTexts = new SceneObject[dto.ButtonCount];
            _winTexts = new SceneObject[dto.ButtonCount];
            _additionObjects = new SceneObject[dto.ButtonCount];
            // Expects one text_{i} panel per button, for example text_0 to text_2 for three
            // buttons, each holding lose_text and win_text children.
            for (int i = 0; i < dto.ButtonCount; i++)
            {
                _skins[i] = _buttons[i].BFSearch<SceneObject>("win_item");
                _additionObjects[i] = Scene.BFSearch<SceneObject>(string.Format("text_{0}", i));
                _loseTexts[i] = _additionObjects[i].BFSearch<SceneObject>("lose_text");
                _winTexts[i] = _additionObjects[i].BFSearch<SceneObject>("win_text");
            }
            _hank = Scene.BFSearch<SceneObject>("hank");
            _hankSound = Scene.BFSearch<SceneObject>("hank_soundMC");
            _cylcleAction1 = _hank.StateMachine.FindStateById<Evtero.States.State>("cycle").EnterAction;
            _cylcleAction2 = _hank.StateMachine.FindStateById<Evtero.States.State>("repeat").EnterAction;
            // Both states share one handler, so the clip changes whenever either animation begins.
            // OnButtonSelected removes both subscriptions.
            _cylcleAction1.Beginning += CylcleActionOnBeginning;
            _cylcleAction2.Beginning += CylcleActionOnBeginning;
        }

        private void CylcleActionOnBeginning()
        {
            _hankSound.PostStateMachineEvent("off");
            // Next(0, 2) returns 0 or 1, so each clip has an equal chance. The off event is posted
            // before every new clip.
            _hankSound.PostStateMachineEvent(_random.Next(0, 2) > 0 ? "cycle_1" : "cycle_2");
        }

        protected async override Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            // Unhooking here stops the clip switching while the result plays.
            _cylcleAction1.Beginning -= CylcleActionOnBeginning;
            _cylcleAction2.Beginning -= CylcleActionOnBeginning;
            
            // State names come from ITEM_STATE, so an item with Id 3 receives win_3.
            _skins[index].PostStateMachineEvent(string.Format(ITEM_STATE, _gameSelected.ScatterInfos[index].Id));
            _winTexts[index].PostStateMachineEvent(string.Format(ITEM_STATE, _gameSelected.ScatterInfos[index].Id));
            SetTotalWin(_winTexts[index], _gameSelected.TotalWin);
            _buttons[index].PostStateMachineEvent(WIN_STATE);
            _additionObjects[index].PostStateMachineEvent(WIN_STATE);
            _hank.PostStateMachineEvent(WIN_STATE);
            _hankSound.PostStateMachineEvent(WIN_STATE);
            await GameTimer.Wait(SHOW_SELECTED_ITEM_DURATION);

            // Only the unpicked items reach this loop, after the chosen one has been shown for
            // SHOW_SELECTED_ITEM_DURATION.
            for (int i = 0; i < _buttons.Length; i++)
            {
                if (i != index)
                {
                    var itemSelect = _gameSelected.ScatterInfos[i].Id;
                    var item = _gameSelected.ScatterInfos[i];
                    _skins[i].PostStateMachineEvent(string.Format(ITEM_STATE, itemSelect));
                    _loseTexts[i].PostStateMachineEvent(string.Format(ITEM_STATE, itemSelect));
                    // A lose text shows the free-spin count when it is positive, otherwise the
                    // multiplier times the total bet. For example, multiplier 5 with a total bet
                    // of 200 passes 1000.
                    SetTotalWin(_loseTexts[i], item.FreeSpinCount > 0 ? item.FreeSpinCount : item.BetMultiplier * _totalBet);
                    _buttons[i].PostStateMachineEvent(DIMMED_STATE);
                    _additionObjects[i].PostStateMachineEvent(DIMMED_STATE);
                }
            }
            
            await GameTimer.Wait(SHOW_UNSELECTED_ITEM_DURATION);

            if (_gameSelected.Type == FeaturedType.Coins)
            {
                Finished(_gameSelected);
            }
            else
            {
                _startButton.PostStateMachineEvent(SHOW_STATE);
            }
        }

        /// <summary>
        /// Formats in three bands. Below 1,000,000 the full value is used. Below 100,000,000 the
        /// value is multiplied by 0.001, truncated by the cast and suffixed with K, so 2,345,678
        /// becomes 2345 then K. Larger values go to ToShortenedString(3, 1).
        /// </summary>
        private static void SetTotalWin(SceneObject item, long totalWin)
        {
            var text = item.BFSearch<TextSceneObject>(TEXT_ITEM);

            if (totalWin < Math.Pow(10, 6)) {
                text.Text = totalWin.ToCommaSeparatedString();
            } else if (totalWin < Math.Pow(10, 8)) {
                totalWin = (long) (totalWin*Math.Pow (10, -3));
                text.Text = totalWin.ToCommaSeparatedString () + "K";
            } else {
                text.Text = totalWin.ToShortenedString (3, 1);
            }
        }
    }
}
