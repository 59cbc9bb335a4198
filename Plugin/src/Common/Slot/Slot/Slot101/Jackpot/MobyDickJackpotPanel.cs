/*
 * Cycles a jackpot panel through five doubloon tiers, showing "ANY n" and a rolling prize value
 * for each. Draw acts as the timer: after SHOW_DELAY seconds in Show it stops the doubloon
 * animation and posts HIDE. When the hide animation ends, OnHideDone advances to the next tier and
 * posts SHOW. OnShowDone then returns to Show and runs any Shift deferred during the switch.
 * Displayed values come from the jackpots and multipliers arrays set by the caller, indexed by the
 * current tier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene;
using Slots.Common;
using Evtero.States;

namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    internal class MobyDickJackpotPanel : SceneObject
    {
        #region Fields

        private readonly SceneObject _scene;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private SceneObject _doubloon;
        private SceneObject _txtPlaceholder;
        private TextSceneObject _commonTxt;
        private TextSceneObject _doubloonTxt;

        /// <summary>
        /// Tier labels; the last one is shown with a trailing "+".
        /// </summary>
        private readonly int[] _doubloonsIcons = { 6, 7, 8, 9, 10 };

        /// <summary>
        /// Percent of total bet that Shift adds for each tier; 0.5 means 0.005 of the bet.
        /// </summary>
        private readonly double[] _prizePoolIncrease = { 1.0, 1.0, 0.5, 0.3, 0.2 }; // In percents

        private double[] _jackpots;
        private double[] _multipliers;
        private long _totalBet;
        private LineCells _line;

        /// <summary>
        /// Game time in seconds at which Show ends and the hide animation starts.
        /// </summary>
        private double _timeToChange;
        /// <summary>
        /// Starts at -1, so NextJackpotInfo must run before anything reads CurrentPrizePool.
        /// </summary>
        private int _currentIndex = -1;

        private PanelStates _panelState = PanelStates.None;

        #endregion

        #region Const

        private const string SHOW = "anim_show";
        private const string HIDE = "anim_hide";
        private const string DEFAULT = "default";

        private const string STOP = "stop";
        private const string START = "start";

        /// <summary>
        /// Number of text objects created for LineCells.
        /// </summary>
        private const int DIGITAL_COUNT = 50; 

        private const int SHOW_DELAY = 6;

        #endregion

        #region Enums

        private enum PanelStates
        {
            None,
            Disabled,
            Show,
            ToNext,
            Shift,
        }

        #endregion

        #region Constructors

        public MobyDickJackpotPanel(SceneObject scene, CancellationTokenSource cancellationTokenSource)
            : base(scene.Game, scene.ContentManager)
        {
            _scene = scene;
            _cancellationTokenSource = cancellationTokenSource;
        }

        #endregion

        public SceneObject Container
        {
            get { return _txtPlaceholder; }
        }

        /// <summary>
        /// Create finds the scene children by name and hooks the show and hide completion handlers.
        /// It must run before the other methods.
        /// </summary>
        public void Create()
        {
            _doubloon = _scene.BFSearch<SceneObject>("any_doubloon");
            _anim_doubloon = _scene.BFSearch<SceneObject>("doubloon_anim");
            _txtPlaceholder = _doubloon.BFSearch<SceneObject>("digital_placeholder");
            _commonTxt = _txtPlaceholder.BFSearch<TextSceneObject>("digital_txt");
            _doubloonTxt = _doubloon.BFSearch<TextSceneObject>("any_txt");

            _doubloon.StateMachine.FindStateById<State>(HIDE).EnterAction.Done += OnHideDone;
            _doubloon.StateMachine.FindStateById<State>(SHOW).EnterAction.Done += OnShowDone;

            // The template text is emptied, and its font and size are copied to DIGITAL_COUNT new
            // lines at the origin, all handed to LineCells.
            _commonTxt.Text = string.Empty;
            var lines = new List<TextSceneObject>();

            for (int i = 0; i < DIGITAL_COUNT; i++)
            {
                var line = new TextSceneObject(Game, ContentManager, _commonTxt.FontName);

                line.Model.Size = new Size(_commonTxt.Model.Size.Width, _commonTxt.Model.Size.Height);
                line.Model.Position = Vector2D.Zero;

                _txtPlaceholder.AddChild(line);

                // Все строки что создали находятся сейчас в этой закорючие 
                lines.Add(line);
            }

            _line = new LineCells(_commonTxt.Model.Size, lines, _cancellationTokenSource);
        }

        /// <summary>
        /// A disabled panel or a cancelled token keeps the state as it is and skips any deferred
        /// shift.
        /// </summary>
        private void OnShowDone()
        {
            if (_panelState == PanelStates.Disabled || _cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            _panelState = PanelStates.Show;

            if (_isNeedToShift)
            {
                _isNeedToShift = false;
                Shift();
            }
        }

        /// <summary>
        /// The tier advances and SHOW is posted even when the panel is disabled, but the doubloon
        /// animation restarts only when it is enabled.
        /// </summary>
        private void OnHideDone()
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            NextJackpotInfo();
            _doubloon.PostStateMachineEvent(SHOW);

            if (_panelState == PanelStates.Disabled)
            {
                return;
            }

            _anim_doubloon.PostStateMachineEvent(START);
        }

        public void NextJackpotInfo()
        {
            // Example: index 4 increments to 5, which is not below the length of 5, so it wraps to
            // 0.
            if (++_currentIndex >= _doubloonsIcons.Length)
            {
                _currentIndex = 0;
            }

            // The last tier yields "ANY 10+".
            string any = "ANY " + _doubloonsIcons[_currentIndex];

            if (_currentIndex == _doubloonsIcons.Length - 1)
            {
                any += "+";
            }

            _doubloonTxt.Text = any;

            RowUpdate();
        }

        private void RowUpdate()
        {
            // Math.Floor drops the fraction before LineCells shows the value.
            _line.Update(Math.Floor(CurrentPrizePool));
        }

        /// <summary>
        /// Enabling returns to Show without resetting _timeToChange. Disabling freezes Draw's timer
        /// and drops any deferred shift.
        /// </summary>
        public void SetActive(bool enable)
        {
            if (enable)
            {
                _panelState = PanelStates.Show;

                _scene.PostStateMachineEvent(DEFAULT);
                _anim_doubloon.PostStateMachineEvent(START);
            }
            else
            {
                _panelState = PanelStates.Disabled;

                _scene.PostStateMachineEvent("dimmed");
                _anim_doubloon.PostStateMachineEvent(STOP);
                _isNeedToShift = false;
            }
        }

        private double CurrentPrizePool
        {
            // Example: jackpot 2000, total bet 100 and multiplier 3 give 2000 + 300 = 2300.
            get { return _jackpots[_currentIndex] + _totalBet * _multipliers[_currentIndex]; }
        }

        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            base.Draw(time, manager);

            if (_panelState == PanelStates.Disabled)
            {
                return;
            }

            double totalSeconds = time.TotalTime.TotalSeconds;

            // The first Draw after creation opens a SHOW_DELAY window from the current game time.
            if (_panelState == PanelStates.None)
            {
                _panelState = PanelStates.Show;
                _timeToChange = totalSeconds + SHOW_DELAY;
                return;
            }

            if (_panelState == PanelStates.Show)
            {
                // The state stays ToNext until OnShowDone sets Show again. In the Shift state Draw
                // does nothing, so the timer waits.
                if (totalSeconds > _timeToChange)
                {
                    _panelState = PanelStates.ToNext;
                    _timeToChange = totalSeconds + SHOW_DELAY;
                    _anim_doubloon.PostStateMachineEvent(STOP);
                    _doubloon.PostStateMachineEvent(HIDE);
                }
            }
        }

        private SceneObject _anim_doubloon;

        private bool _isNeedToShift;

        /// <summary>
        /// Raises the shown value in three awaited steps. It acts only in Show; other states except
        /// ToNext ignore the call.
        /// </summary>
        public async void Shift()
        {
            switch (_panelState)
            {
                case PanelStates.Show:
                    _panelState = PanelStates.Shift;

                    var prizePool = CurrentPrizePool;
                    // Example: bet 1000 on tier 2 (0.5) gives increase 5 and steps of 5/3. From
                    // 2000 the floored steps show 2001, 2003 and 2005, and the last step uses
                    // endPrizePool exactly so fractions don't accumulate.
                    var increase = _totalBet*(_prizePoolIncrease[_currentIndex]/100);
                    var endPrizePool = prizePool + increase;

                    var shift = increase/3;

                    for (int i = 0; i < 3; i++)
                    {
                        if (i + 1 == 3)
                        {
                            prizePool = endPrizePool;
                        }
                        else
                        {
                            prizePool += shift;
                        }

                        // A switch to ToNext during an await ends the stepping early.
                        if (_panelState == PanelStates.ToNext)
                        {
                            break;
                        }

                        await _line.Shift(Math.Floor(prizePool));

                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                    // Show is restored unless SetActive(false) disabled the panel during the
                    // steps.
                    if (_panelState != PanelStates.Disabled)
                    {
                        _panelState = PanelStates.Show;
                    }
                    break;
                case PanelStates.ToNext:
                    // During a tier switch the shift is deferred, and OnShowDone runs it when the
                    // next tier is shown.
                    _isNeedToShift = true;
                    break;
            }
        }

        public void SetMultipliers(double[] multipliers)
        {
            _multipliers = multipliers;
        }

        public void JackpotsUpdate(double[] jackpots, long totalBet)
        {
            _jackpots = jackpots;
            _totalBet = totalBet;
        }

        public void JackpotReset(int index)
        {
            // Only the base amount is zeroed; the display changes on the next RowUpdate.
            _jackpots[index] = 0;
        }

        /// <summary>
        /// Unlike JackpotsUpdate, this refreshes the displayed value immediately.
        /// </summary>
        public void TotalBetUpdate(long totalBet)
        {
            _totalBet = totalBet;
            RowUpdate();
        }
    }
}
