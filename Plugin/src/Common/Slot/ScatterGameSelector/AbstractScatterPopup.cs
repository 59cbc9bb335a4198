/*
 * Loads a popup scene, wires its numbered pick buttons and an optional start button, and turns the
 * server's answer to a pick into a GameSelected result reported through Finished. The constructor
 * copies the configuration, loads the scene resource by path, builds the root scene object and
 * then runs Initiliaze, which finds the buttons by name pattern. A pick disables every button and
 * awaits the scatter request for that index. On a null answer it finishes at once with an empty
 * result; otherwise it stores the outcome in _gameSelected for the start button or a subclass to
 * report.
 */
using System;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using LoadContext = Plugin.Common.Slot.Slot.LoadContext;

namespace Plugin.Common.Slot.ScatterGameSelector
{
    abstract class AbstractScatterPopup
    {
        protected const int SHOW_UNSELECTED_ITEM_DURATION = 3000;
        protected const int SHOW_SELECTED_ITEM_DURATION = 2000;
        protected const string SHOW_STATE = "show";

        public SceneObject Scene { get; private set; }
        public float Fade { get; private set; }
        public bool IsShowFromCenter { get; private set; }
        
        /// <summary>
        /// Starts as an empty delegate, so invoking Finished with no subscriber does not throw a
        /// NullReferenceException.
        /// </summary>
        public Action<GameSelected> Finished = delegate {  };

        private readonly LoadContext.ScatterGameRequestAsync _scatterGameRequest;
        protected readonly long _totalBet;
        
        protected readonly Button[] _buttons;
        protected Button _startButton;
        
        protected AbstractScatterPopup(LoadContext.ScatterGameRequestAsync scatterGameRequest, IContentManager contentManager, SceneBuilder builder, long totalBet, ScatterPopupConfigurationDto initDto)
        {
            _scatterGameRequest = scatterGameRequest;
            _totalBet = totalBet;
            // Only the array length comes from the configuration here; each slot is filled by
            // Initiliaze.
            _buttons = new Button[initDto.ButtonCount];
            Fade = initDto.Fade;
            IsShowFromCenter = initDto.IsShowFromCenter;
            // Must be assigned before the Load call and Initiliaze, since both read _initDto.
            _initDto = initDto;
            
            var resource = contentManager.Load<SceneResource>(_initDto.ScenePath);
            // Scene has to exist before Initiliaze runs, because every button lookup searches
            // inside it.
            Scene = builder.BuildSceneObject<SceneObject>(ROOT_SCENE, resource);

            // Calling the virtual Initiliaze from the constructor means an override runs before
            // the subclass's own constructor body has set its fields.
            Initiliaze();
        }

        protected virtual void Initiliaze()
        {
            // May yield null; the start button is optional and its wiring is skipped below in that
            // case.
            _startButton = Scene.BFSearch<Button>(_initDto.StartButtonNamePattern);
            for (var i = 0; i < _buttons.Length; i++)
            {
                // Copies the loop variable so each click handler captures its own index; capturing
                // i directly would give every handler the value the loop ends with,
                // _buttons.Length.
                var itemIndex = i;
                // The pattern is formatted with the button index, so a pattern of "item{0}" looks
                // up item0, item1 and so on.
                var button = Scene.BFSearch<Button>(String.Format(_initDto.ButtonNamePattern, i));
                button.Clicked += () => OnButtonSelected(itemIndex);
                _buttons[i] = button;
            }

            if (_startButton != null)
            {
                // The start button reports _gameSelected as it is when clicked; before any pick it
                // reports a GameSelected with Type None.
                _startButton.Clicked += () => Finished(_gameSelected ?? new GameSelected());
            }
        }

        protected virtual async Task OnButtonSelected(int index)
        {
            //Отключение кнопок 
            for (var i = 0; i < _buttons.Length; i++)
            {
                _buttons[i].IsTouchable = false;
            }
            
            var result = await _scatterGameRequest(index);

            if (result == null)
            {
                // A null response ends the popup with a Type None result, and the buttons stay
                // disabled.
                Finished(new GameSelected());
                return;
            }
            // Keeps the whole list plus the picked index, which SelectedInfo later uses to read
            // the chosen entry.
            _gameSelected = new GameSelected(result.ScatterInfos, index);
            // Only the entry at the picked index sets the result, checked in priority order: Bonus
            // first, then free spins, then coins.
            for (int i = 0; i < result.ScatterInfos.Count; ++i)
            {
                var scatterInfo = result.ScatterInfos[i];
                if (i == index)
                {
                    if (scatterInfo.Bonus)
                    {
                        _gameSelected.Type = FeaturedType.Bonus;
                    }
                    else if (scatterInfo.FreeSpinCount > 0)
                    {
                        _gameSelected.Type = FeaturedType.FreeSpins;
                        // For free spins TotalWin holds a spin count rather than a coin amount.
                        _gameSelected.TotalWin = scatterInfo.FreeSpinCount;
                    }
                    else
                    {
                        _gameSelected.Type = FeaturedType.Coins;
                        // For example, a BetMultiplier of 5 with a total bet of 200 gives a
                        // TotalWin of 1000.
                        _gameSelected.TotalWin = scatterInfo.BetMultiplier * _totalBet;
                    }
                }
            }
        }

        protected GameSelected _gameSelected;
        private readonly ScatterPopupConfigurationDto _initDto;
        private const string ROOT_SCENE = "root";
    }

    public class GameSelected
    {
        private readonly int _selectedIndex;
        public FeaturedType Type;
        public long TotalWin;

        public ScatterInfo SelectedInfo
        {
            // Indexing a null list throws, so this fails on an instance made with the
            // parameterless constructor.
            get { return ScatterInfos[_selectedIndex];}
        }

        public GameSelected(System.Collections.Generic.List<ScatterInfo> scatterInfos, int selectedIndex)
        {
            _selectedIndex = selectedIndex;
            ScatterInfos = scatterInfos;
        }

        /// <summary>
        /// Leaves ScatterInfos null and TotalWin at 0.
        /// </summary>
        public GameSelected()
        {
            Type = FeaturedType.None;
        }

        public System.Collections.Generic.List<ScatterInfo> ScatterInfos { get; private set; }
    }
}
