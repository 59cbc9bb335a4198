/*
 * Drives a three-wheel bonus in which each pick stops the current wheel on a server-chosen sector,
 * and a zero result moves play to the next, smaller wheel. _currentWheelIndex is the shared state:
 * InitializeStartMessage and CreateRestoreMessages build messages for it, and
 * ConvertResponceToMessage advances it. The deferred scene actions StartWheel and
 * StopWheelAnimation act on the RotationController built for that index. Start hooks the frame
 * tick that updates the controller, and Stop unhooks it and releases the controller and timer.
 * Jackpot amounts kept from the start response decide the finish win type, the popup round and the
 * share tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ReelsEngine.BaseGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.Common.Minigame.Common;
using BrivaRix.Common.Screens.DailyBonus;
 
namespace Plugin.Common.Minigame
{
    class MiniGame102 : MiniGamePluginV3
    { 
        private RotationController _currentRotationController;
        private GameTimer _gameTimer;
        private int _currentWheelIndex;
        
        /// <summary>
        /// Sector counts per wheel, in play order. They also slice the start response's icons into
        /// consecutive per-wheel ranges: 0 to 35, 36 to 59 and 60 to 71.
        /// </summary>
        private readonly int[] WLEEL_SECTORS_COUNT = 
            { 
                WHEEL_1_SECTORS, 
                WHEEL_2_SECTORS, 
                WHEEL_3_SECTORS 
            };

        /// <summary>
        /// Angle offset passed to each wheel's RotationController, indexed like the sector counts.
        /// </summary>
        private readonly float[] LUG_OFFSET_ANGLE = 
            {
                260f, 
                210f, 
                420f
            };

        private const int WHEEL_1_SECTORS = 36;
        private const int WHEEL_2_SECTORS = 24;
        private const int WHEEL_3_SECTORS = 12;
        
        /// <summary>
        /// Icon positions holding the jackpot values: 56 falls in the second wheel's range, and 65
        /// and 71 fall in the third's.
        /// </summary>
        private const int MINI_WIN_POSITION = 56;
        private const int MAJOR_WIN_POSITION = 65;
        private const int MEGA_WIN_POSITION = 71;
        
        private const int MAX_PICKS = 3;
        private const string MINI_VALUE_KEY = "MiniValue";
        private const string MAJOR_VALUE_KEY = "MajorValue";
        private const string MEGA_VALUE_KEY = "MegaValue";
        private const string WIN_TYPE_KEY = "WinType";
        private const string START_WHEEL_KEY = "StartWheel";
        private const string STOP_WHEEL_KEY = "StopWheel";
        
        private const string WHEEL_PATTERN = "wheel_{0}";
        private const string WHEEL_1_VALUES = "Wheel1Values";
        private const string WHEEL_2_VALUES = "Wheel2Values";
        private const string WHEEL_3_VALUES = "Wheel3Values";
        private const string WHEEL_INDEX_KEY = "WheelIndex";
        private const string STEP_INDEX_KEY = "StepIndex";
        private const string SPIN_KEY = "SpinState";
        private const string SPIN_STATE = "spin";
        private const string DEFAULT_STATE = "default";
        private const string WHEEL_DIM = "WheelDim";
        private const string BG_SOUND = "bg_sound";
        private const string BG_SOUND_STATE_PATTERN = "bg_{0}";
        private const string ARROWS = "Arrows";  
        private const string WIN_INDEX = "WinIndex";
        private const string WHEEL_ARROW_PATTERN = "wheel_{0}.arrow_{1}";
        private const string WHEEL_SPIN_SOUND = "wheel_spin_sound";
        private const string STOP_STATE_PATTERN = "stop_{0}";
        private const string SPIN_STATE_PATTERN = "spin_{0}";
        
        /// <summary>
        /// Jackpot values read at start are compared against later pick amounts; _amountValue holds
        /// the amount of the closing pick.
        /// </summary>
        private int _megaWinValue;
        private int _majorWinValue;
        private int _miniWinValue;
        private int _amountValue;
        
        public MiniGame102(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 102, gameService, startParams)
        {
        }

        /// <summary>
        /// Lets derived games reuse this wheel logic under their own game and sub-game ids.
        /// </summary>
        protected MiniGame102(int gameId, int subGameId, GameService gameService, MiniGame.StartParams startParams)
            : base(gameId, subGameId, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            var winValues = bonusMessage.icons;
            _megaWinValue = winValues[MEGA_WIN_POSITION];
            _majorWinValue = winValues[MAJOR_WIN_POSITION];
            _miniWinValue = winValues[MINI_WIN_POSITION];
            
            // Displayed jackpot amounts are scaled by the total bet; e.g. a mini value of 50 at
            // bet 20 shows 1000.
            initMessage.SetValue(MINI_VALUE_KEY, bonusMessage.totalbet * _miniWinValue);
            initMessage.SetValue(MAJOR_VALUE_KEY, bonusMessage.totalbet * _majorWinValue);
            initMessage.SetValue(MEGA_VALUE_KEY, bonusMessage.totalbet * _megaWinValue);
            // The first two lists drop non-positive icons. The second also drops the mini value,
            // and the third drops the mega and major values, which are sent through their own keys
            // above.
            initMessage.SetValue(WHEEL_1_VALUES, winValues.Take(WLEEL_SECTORS_COUNT[0]).Where(v => v > 0));
            initMessage.SetValue(WHEEL_2_VALUES, winValues.Skip(WLEEL_SECTORS_COUNT[0]).Take(WLEEL_SECTORS_COUNT[1]).Where(v => v > 0 && v != winValues[MINI_WIN_POSITION]));
            initMessage.SetValue(WHEEL_3_VALUES, winValues.Skip(WLEEL_SECTORS_COUNT[0] + WLEEL_SECTORS_COUNT[1]).Take(WLEEL_SECTORS_COUNT[2]).Where(v => v != winValues[MEGA_WIN_POSITION] && v != winValues[MAJOR_WIN_POSITION]));
            
            // The argument is evaluated now, so the deferred start action spins the wheel that is
            // current at this moment.
            initMessage.DynamicActions.Add(START_WHEEL_KEY, StartWheelAnimation(_currentWheelIndex));
            initMessage.Picks = MAX_PICKS;
            initMessage.SetValue(SPIN_KEY, SPIN_STATE);
            base.InitializeStartMessage(initMessage, bonusMessage);

        }
        
        /// <summary>
        /// Builds messages lazily as an iterator, so the wheel index changes happen only as the
        /// caller enumerates them. The order is: stop the wheel, show the result, possibly advance
        /// wheels, then finish on close.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {           
            // The stop action captures the wheel index before any advance below, so it stops the
            // wheel that was just picked.
            var stopMessage = new RoundMessage(MessageResult.Flip);
            stopMessage.DynamicActions.Add(STOP_WHEEL_KEY, StopWheelAnimation(response.userSelection, _currentWheelIndex));
            yield return stopMessage;

            var result = new RoundMessage(MessageResult.BookPage);           
            result.SetValue(WHEEL_INDEX_KEY, _currentWheelIndex + 1);
            // 0 for a positive amount, 1 for zero or less.
            result.SetValue(WIN_INDEX, response.levelAmount > 0 ? 0 : 1);            
            yield return result;

            // A zero amount advances to the next wheel. The message names the wheel just finished
            // and the 1-based step now reached, starts the new wheel and lists its 17 arrow
            // objects, e.g. wheel_2.arrow_0 to wheel_2.arrow_16 after leaving the first wheel.
            if ((int)response.levelAmount == 0)
            {
                var selection = new RoundMessage(MessageResult.ChestOpen);
                selection.SetValue(WHEEL_INDEX_KEY, _currentWheelIndex + 1);
                _currentWheelIndex++;
                selection.SetValue(STEP_INDEX_KEY, _currentWheelIndex + 1);
                selection.DynamicActions.Add(START_WHEEL_KEY, StartWheelAnimation(_currentWheelIndex));
                selection.SetValue(ARROWS, Enumerable.Range(0, 17).Select(i => string.Format(WHEEL_ARROW_PATTERN, _currentWheelIndex + 1, i )));
                yield return selection;
                // Reaching the third wheel (index 2) adds a Bonus message.
                if (_currentWheelIndex == 2)
                    yield return new RoundMessage (MessageResult.Bonus);
            }

            // Hitting the mega value also advances the wheel index, without starting a new wheel.
            if ((int) response.levelAmount == _megaWinValue)
            {
                var jackpot = new RoundMessage(MessageResult.Scatter);
                _currentWheelIndex++;
                yield return jackpot;
            }
            
            // On close, queued messages are stopped and cleared before the finish round, and the
            // final amount is stored for GetShareEventArgs.
            if (BonusGameState == BonusState.Closed)
            {
                yield return new RoundMessage(MessageResult.Bomb);
                StopMessagesQueue(true);
                ClearMessagesQuery();

                _amountValue = (int)response.levelAmount;
                var message = GetFinishMessage(response);
                message.SetValue(WIN_TYPE_KEY, GetWinState((int)response.levelAmount));
                int index = GeFinishPopupIndex((int)response.levelAmount);
                yield return new NextRoundMessage(index, message);
            }
        }

        /// <summary>
        /// Mini and major wins go to the round before the last, mega to two before it, and anything
        /// else to the last. Mini is tested first, so equal jackpot values resolve as mini.
        /// </summary>
        private int GeFinishPopupIndex(int amount)
        {
            if (amount == _miniWinValue || amount == _majorWinValue)
                return MiniGameEngine.LastRoundIndex - 1;
            
            if (amount == _megaWinValue)
                return MiniGameEngine.LastRoundIndex - 2;
            
            return MiniGameEngine.LastRoundIndex;
        }

        /// <summary>
        /// Returns an empty string for mega and for non-jackpot amounts.
        /// </summary>
        private string GetWinState(int amount)
        {
            if (amount == _miniWinValue)
            {
                return "mini";
            }
            if (_majorWinValue == amount)
            {
                return "major";
            }
            return string.Empty;
        }

        /// <summary>
        /// The count of recorded choices is the number of wheels already stopped, so it becomes the
        /// index of the wheel to resume; e.g. two choices resume the third wheel.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var steps = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            _currentWheelIndex = steps.Count;
            var result = new RoundMessage();
            InitializeStartMessage(result, bonusMessage);
            // Replaces the start action added by InitializeStartMessage with one that first sets
            // finished wheels to their stopped sectors.
            result.DynamicActions[START_WHEEL_KEY] = RestoreWheel(steps);
            result.SetValue(SPIN_KEY, DEFAULT_STATE);
            var selection = new RoundMessage(MessageResult.LuckySpin);
            selection.SetValue(STEP_INDEX_KEY, _currentWheelIndex + 1);
            // Dims wheels 1 through the resumed index; for index 2 that is wheels 1 and 2.
            selection.SetValue(WHEEL_DIM, Enumerable.Range(1, _currentWheelIndex));
            RestoreMessages.Add(selection); 
            return new NextRoundMessage(0, result);
        }

        /// <summary>
        /// Returns null without a scene. Otherwise it binds the scene object wheel_N, where N is
        /// the 1-based index, with that wheel's sector count and offset.
        /// </summary>
        private RotationController CreateRotationController(SceneObject scene, int wheelIndex)
        {
            if (scene == null)
                return null;
                return new RotationController(new SceneObjectRotateableAdapter( scene.FindById<SceneObject>(string.Format(WHEEL_PATTERN,wheelIndex + 1))), null, WLEEL_SECTORS_COUNT[wheelIndex], LUG_OFFSET_ANGLE[wheelIndex], scene.Game);  
        }

        private AbstractAction StartWheelAnimation(int wheelIndex)
        {
            return new FuncAction(() => StartWheel(wheelIndex), true);
        }

        /// <summary>
        /// Runs when the deferred action fires, using the scene of the round current then. It
        /// replaces _currentRotationController, then posts bg_N to the background sound and spin_N
        /// to the spin sound, with N 1-based.
        /// </summary>
        private void StartWheel(int wheelIndex)
        {
              var scene = MiniGameEngine.CurrentRound.Scene;
              if (scene == null)
                return;
            _currentRotationController = CreateRotationController(scene, wheelIndex); 
            if (_currentRotationController != null)
                        _currentRotationController.Start();  
    	      scene
                .BFSearch<SceneObject>(new FastString(BG_SOUND))
                .PostStateMachineEvent(string.Format(BG_SOUND_STATE_PATTERN, wheelIndex + 1));
                scene
                .BFSearch<SceneObject>(new FastString(WHEEL_SPIN_SOUND))
                .PostStateMachineEvent(string.Format(SPIN_STATE_PATTERN, wheelIndex + 1));
        }

	/// <summary>
	/// Each recorded choice stops its wheel in order, using controllers that are not kept, then the
	/// next wheel starts; e.g. choices [5, 12] set wheels 0 and 1 to sectors 5 and 12, then call
	/// StartWheel(2).
	/// </summary>
	private AbstractAction RestoreWheel(List<int> userChoices)
        {
            return new FuncAction(() =>
                    {
                        var index = 0;
                        foreach (var choice in userChoices)
                        {
                            var controller = CreateRotationController(MiniGameEngine.CurrentRound.Scene, index++);
                            if (controller != null)
                            controller.SetStoppedSector(choice);
                        }
                        StartWheel(index);
                    }, true);                
        }

        /// <summary>
        /// The returned sequence holds on its WaitAction until the asynchronous stop completes, or
        /// skips it at once when no controller exists, so later actions wait for the wheel to
        /// settle.
        /// </summary>
        private AbstractIntervalAction StopWheelAnimation(int sectorToStop, int wheelIndex)
        {
            var action = new WaitAction();
            return new SequenceAction(
                new FuncAction(() =>
                {
                    if (_currentRotationController != null)
                    {
                        // act is declared before assignment so the handler can unsubscribe itself
                        // after its first call, making it run only once per stop.
                        Action<float> act = null;
                        act = t =>
                        {
                            OnWheelStopping(t, wheelIndex);
                            if (_currentRotationController != null)
                                _currentRotationController.Stopping -= act;
                        };
 
                        _currentRotationController.Stopping += act;
                        _currentRotationController.StopAsync(sectorToStop).ContinueWith(t => action.Skip = true);
                    }
                    else
                    {
                        action.Skip = true;
                    }
                }, true),
                action);
        }

        /// <summary>
        /// Subscribed to the frame tick in Start; it advances the wheel rotation each frame.
        /// </summary>
        private void OnRoundFramePulsate(float time)
        {
            if (_currentRotationController != null)
                _currentRotationController.Update(time);
        }

        /// <summary>
        /// Chooses the share tag by matching the closing amount against mini, then major, then
        /// mega; any other amount gets the general tag.
        /// </summary>
        private BonusGameShareEventArgs GetShareEventArgs(long totalWin)
        {
            if (_amountValue == _miniWinValue)
                return new BonusGameShareEventArgs(totalWin, SubGameId, 
                    "Ho Ho Ho! First 5 clickers get 1000 coins!",
                    "I just won Santa’s Jackpot!", 
                    "Mini_Jackpot");

            if (_amountValue == _majorWinValue)
                return new BonusGameShareEventArgs(totalWin, SubGameId, 
                    "Ho Ho Ho! First 5 clickers get 1000 coins!",
                    "I just won Santa’s Jackpot!",
                    "Major_Jackpot");

            if (_amountValue == _megaWinValue)
                return new BonusGameShareEventArgs(totalWin, SubGameId, 
                    "Ho Ho Ho! First 5 clickers get 1000 coins!",
                    "I just won Santa’s Jackpot!", 
                    "Mega_Jackpot");

            return new BonusGameShareEventArgs(totalWin, SubGameId,
                    "Ho Ho Ho! First 5 clickers get 1000 coins!",
                    "I just played Santa’s Jackpot!",
                    "Santas_Jackpot"); 
        }

        /// <summary>
        /// Delays the stop sound state by the stopping time minus the state's length. E.g. time 2.5
        /// with a 1.0 state posts after 1.5, while a state as long as the time or longer is posted
        /// at once.
        /// </summary>
        private void OnWheelStopping(float time, int wheelIndex)
        {
            if (MiniGameEngine.CurrentRound != null)
            {
                var sound = MiniGameEngine.CurrentRound.Scene.BFSearch<SceneObject>(new FastString(WHEEL_SPIN_SOUND));
                var state = string.Format(STOP_STATE_PATTERN, wheelIndex + 1);
                var duration = time - sound.FindStateDuration(state);
                if (duration > 0)
                {
                    _gameTimer = new GameTimer(duration, GameTimer.TimerMode.OneShot);
                    Action onTimer = null;
                    // The timer handler removes itself and stops the timer, so it fires once;
                    // _gameTimer is kept so that Stop can cancel a pending timer.
                    onTimer = () =>
                              {
                                  sound.PostStateMachineEvent(state);
                                  _gameTimer.Elapsed -= onTimer;
                                  _gameTimer.Stop();  
                              };
                    _gameTimer.Elapsed += onTimer;
                }
                else
                    sound.PostStateMachineEvent(state);
            } 
        }

        protected override void SendShareRequest (long totalWin)
        {
           RaiseShareBonusGameEvent(GetShareEventArgs(totalWin));
        }

        /// <summary>
        /// The frame hook is added only when a round is current; Stop removes it under the same
        /// check.
        /// </summary>
        public override void Start()
        {
            if (MiniGameEngine.CurrentRound != null)
                MiniGameEngine.CurrentRound.Scene.Game.FramePulsate += OnRoundFramePulsate;
            base.Start();
        }

        public override void Stop()
        {
            if (MiniGameEngine.CurrentRound != null)
                MiniGameEngine.CurrentRound.Scene.Game.FramePulsate -= OnRoundFramePulsate;

            // Releases the wheel controller and any pending stop-sound timer before the base
            // shutdown.
            if (_currentRotationController != null)
                _currentRotationController.Dispose();

            if (_gameTimer != null)
                _gameTimer.Stop();

            base.Stop();
        }
    }
}
