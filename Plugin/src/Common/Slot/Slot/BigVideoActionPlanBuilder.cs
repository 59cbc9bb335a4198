/*
 * Inserts a big-video super stack sequence ahead of the normal win-line animations for regular,
 * free, auto and scatter spins. Each of the four builder overrides asks the stack detector for a
 * super stack in the response held by the state machine's stop state. When that super stack is not
 * valid, the base plan is returned unchanged. Otherwise the plan becomes a sequence: the super
 * stack plays, then the base line animation runs; for regular and scatter spins the start-spin
 * sound is stopped first. The super stack action starts the big video, waits for its duration and
 * stops it, and any additional icons and the icon sound share those start and stop points.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Common.SuperStack;
using Config = ReelsEngine.BaseGame.Config;


namespace Plugin.Common.Slot.Slot {
    class BigVideoActionPlanBuilder : BaseActionPlanBuilder {
        protected readonly IReelAnimationActivator _bigVideoActivator;
        private readonly GameStateMachine<SpinResponse> _gameStateMachine;
        private readonly IIconModel _iconModel;
        protected readonly BaseStackDetector _stackDetector;

        /// <summary>
        /// Protected and true by default, so subclasses can turn off the icon sound that
        /// GetSuperStackAction adds to its start and stop groups.
        /// </summary>
        protected bool _isPlayIconSound = true;

        /// <summary>
        /// Read each time it is used, so it reflects whatever response the stop state holds when a
        /// plan is built.
        /// </summary>
        protected SpinResponse CurrentResponse
        {
            get
            {
                return _gameStateMachine.Stop.CurrentResponse;
            }
        }

        public BigVideoActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, 
            GameStateMachine<SpinResponse> gameStateMachine, IIconModel iconModel,
            IReelAnimationActivator bigVideoActivator, BaseStackDetector stackDetector)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator,
                wildActivator, featureActivator, wildIcons, wildEnumerator) {
            _bigVideoActivator = bigVideoActivator;
            _gameStateMachine = gameStateMachine;
            _iconModel = iconModel;
            _stackDetector = stackDetector;
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, Config.ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid) return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);

            // The start-spin sound is stopped before the super stack plays; the free-spin and
            // auto-spin overrides do not add this step.
            return new SequenceAction(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()), 
                GetSuperStackAction(superStack), base.BuildRegularLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, Config.ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid) return base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);

            return new SequenceAction(
                GetSuperStackAction(superStack), base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, Config.ISpinConfig config, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid) return base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds);

            return new SequenceAction(
                GetSuperStackAction(superStack), base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, Config.ISpinConfig config,
            Config.IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var superStack = _stackDetector.GetSuperStack(CurrentResponse);
            if (!superStack.IsValid) return base.BuildScatterLineAnimation(winLines, viewReels, config,
                anticipatorConfig, sounds);

            return new SequenceAction(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()),
                GetSuperStackAction(superStack),
                base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }

        /// <summary>
        /// Builds start group, then delay, then stop group. The last argument passed to the
        /// activator packs the stack size as Width*10 + Height: a 2-wide, 3-high stack gives 23,
        /// which the activator splits back into 3 and 2 to choose its scene. Height must stay below
        /// 10 for that split to hold.
        /// </summary>
        protected AbstractIntervalAction GetSuperStackAction(SuperStackDescription superStack)
        {
            var startBigVideoIconActions = new List<AbstractIntervalAction>
            {
                new FuncAction(() => _bigVideoActivator.Start(superStack.Position.X, superStack.Position.Y,
                    superStack.IconId, superStack.Size.Width*10 + superStack.Size.Height), true)
            };
            var finishBigVideoIconActions = new List<AbstractIntervalAction>
            {
                new FuncAction(() => _bigVideoActivator.Stop(superStack.Position.X, superStack.Position.Y,
                    superStack.IconId, superStack.Size.Width*10 + superStack.Size.Height), true)
            };

            // Each additional icon gets its "repeated" animation started with the video and
            // stopped with it, so both run for the same span.
            foreach (var icon in superStack.AdditionalIcons)
            {
                startBigVideoIconActions.Add(
                    ActionPlans.Line.StartAnimationOnIcon(engine, icon.ReelId, icon.RowId, "repeated"));
                finishBigVideoIconActions.Add(
                    ActionPlans.Line.StopAnimationOnIcon(engine, icon.ReelId, icon.RowId, "repeated"));
            }

            if (_isPlayIconSound)
            {
                startBigVideoIconActions.Add(ActionPlans.Sounds.Play(_iconModel.GetIconSound(superStack.IconId)));
                finishBigVideoIconActions.Add(ActionPlans.Sounds.Stop(_iconModel.GetIconSound(superStack.IconId)));
            }
            

            // Start is also attached to the group's Beginning event. With BigVideoActivator, a
            // repeated Start reuses the scene already loaded and posts the play event again rather
            // than loading a second scene.
            var startBigVideoAction = new ParallelAction(startBigVideoIconActions);
            startBigVideoAction.Beginning += () => _bigVideoActivator.Start(superStack.Position.X,
                superStack.Position.Y, superStack.IconId, superStack.Size.Width * 10 + superStack.Size.Height);

            var finishBigVideoAction = new ParallelAction(finishBigVideoIconActions);
            // AnimationDuration is called now, while the plan is built, not when the delay runs.
            // With BigVideoActivator that call already loads the video scene into its holder so it
            // can read the play state's duration.
            return new SequenceAction(startBigVideoAction, ActionPlans.Delay(
                _bigVideoActivator.AnimationDuration(
                    superStack.Position.X, superStack.Position.Y, superStack.IconId, superStack.Size.Width*10 + superStack.Size.Height)), finishBigVideoAction);
        }
    }
}
