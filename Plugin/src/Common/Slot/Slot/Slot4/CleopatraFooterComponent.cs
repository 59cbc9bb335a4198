/*
 * Footer component for the Cleopatra slot that adds clickable line buttons to the standard footer.
 * CreateFooter builds the CleopatraFooter and keeps the scene. Initialize then reads the selected,
 * available and total line counts, finds the buttons and subscribes to level changes. Pressing a
 * button sends a LinesSetPressed request, while LinesChanged messages and level changes refresh
 * the button states through UpdateLineButtons. Unload drops the level subscription and references.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using Slots.Common;
using Button = Evtero.SceneV2.Widgets.Button;

namespace Plugin.Common.Slot.Slot.Slot4
{
    internal class CleopatraFooterComponent : FooterWithGameStateMachine
    {
        private SceneObject _gameScene;
        /// <summary>
        /// Last selected line count, taken from the bet manager at start and from each LinesChanged
        /// message.
        /// </summary>
        private int _lastLinesCount;
        /// <summary>
        /// Line count allowed at the current user level; buttons past it are locked.
        /// </summary>
        private int _avalableLinesCount;
        private int _maxLinesCount;
        private GameSession _session;

        private List<Button> _lineButtons = new List<Button>();
        private GameFeatureManager _featureManager;
        private CleopatraFooter _cleopatraFooter;
        private GameEnvironment _environment;

        public CleopatraFooterComponent(int stepLines)
            : base(stepLines) { }
        
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _environment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            base.Initialize();
            _avalableLinesCount = MachineEnvironment.BetManager.MaxLinesCount;
            _lastLinesCount = MachineEnvironment.BetManager.LinesCount;
            // The line model's total line count bounds how many button ids are searched.
            _maxLinesCount = _environment.LineModel.LineCount;
            // Relies on CreateFooter having set _cleopatraFooter and _gameScene before Initialize
            // runs.
            InitLineButtons();

            SubscribeForUserLevelChanges();
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            _cleopatraFooter = new CleopatraFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, MachineEnvironment.EventAggregator);
            _gameScene = context.Scene;
            return _cleopatraFooter;
        }

        private void InitLineButtons()
        {
            var btnId = "line_btn_";
            // Looks for ids line_btn_0 up to line_btn_{max-1}. Missing ids are skipped, so later
            // buttons take lower list positions and a gap shifts the line count they send.
            for (int i = 0; i < _maxLinesCount; i++)
            {
                var currentId = btnId + i;
                var btn = _gameScene.FindById<Button>(currentId);
                if (btn != null)
                {
                    _cleopatraFooter.RegisterLineButton(btn);
                    _lineButtons.Add(btn);
                    btn.TouchUp += LineBtnOnTouchUp;
                }
            }
            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        public override void Handle(LinesChanged message)
        {
            base.Handle(message);
            _lastLinesCount = (int)message.Count;
            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        private void SubscribeForUserLevelChanges()
        {
            _featureManager = MachineEnvironment.BetManager;
            _session = MachineEnvironment.GameSession;
            _session.LevelChanged += GameSessionOnLevelChanged;
        }

        private void GameSessionOnLevelChanged(int level)
        {
            // Only the available count changes on a level change; the selected count is kept.
            _avalableLinesCount = _featureManager.MaxLinesCount;
            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        private void LineBtnOnTouchUp(SceneObject btn, Touch touch, Touch upTouch)
        {
            // List position plus one is the requested line count, e.g. line_btn_4 found at
            // position 4 requests 5 lines.
            var lines = _lineButtons.IndexOf((Button) btn)+1;
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesSetPressed(lines));
        }

        public override void Unload(LoadContext context)
        {
            // The null check covers an Unload without a prior Initialize.
            if (_session != null)
            {
                _session.LevelChanged -= GameSessionOnLevelChanged;
            }

            _gameScene = null;
            _session = null;
            _featureManager = null;

            base.Unload(context);
        }
    }
}
