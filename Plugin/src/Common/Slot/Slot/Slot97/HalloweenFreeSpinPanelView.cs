/*
 * Draws the free-spin progress panel: a row of steps grouped into pictures, the last picture
 * standing for the prize. InitProgress sets every step and picture straight to its state, while
 * IncrementProgress builds one action list that flies a ball from each triggering reel icon to its
 * step, lights it and turns completed pictures wild through the wild activator. Initialize has to
 * run first, since the other methods use the objects and step count it finds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanelView : IProgressPanelView
    {
        private readonly HalloweenFreeSpinWildActivator _wildActivator;

        private GameEnvironment _gameEnvironment;
        private ActionLauncher _actionLauncher;
        private IEventAggregator _eventAggregator;

        private SceneObject _magicBall;
        private SceneObject _magicBallCollapse;
        private SceneObject _panel;
        private SceneObject[] _steps;
        private SceneObject[] _pictures;
        private SceneObject _prize;
        /// <summary>
        /// Steps per picture by integer division; for example 12 steps and 4 pictures give 3.
        /// </summary>
        private int _stepsPerPicture;

        public HalloweenFreeSpinPanelView(HalloweenFreeSpinWildActivator wildActivator, IEventAggregator eventAggregator)
        {
            _wildActivator = wildActivator;
            _eventAggregator = eventAggregator;
        }

        public void Initialize(SceneObject scene, GameEnvironment gameEnvironment)
        {
            _gameEnvironment = gameEnvironment;
            _actionLauncher = new ActionLauncher(scene);

            _panel = scene.FindById<SceneObject>("fs_panel");
            _steps = _panel.FindAllByPattern("step_{0}").ToArray();
            _pictures = _panel.FindAllByPattern("icon_{0}").ToArray();
            // The prize is the last picture found.
            _prize = _pictures[_pictures.Length - 1];
            _magicBall = scene.FindById<SceneObject>("magic_ball_fly");
            _magicBallCollapse = scene.FindById<SceneObject>("magic_ball_collapse");
            _stepsPerPicture = _steps.Length / _pictures.Length;

            _wildActivator.Initialize(gameEnvironment);
        }

        /// <summary>
        /// Steps below value are turned on, and each picture whose closing step is below value
        /// becomes wild; with 3 steps per picture and value 4, steps 0 to 3 are on and picture 0,
        /// closed by step 2, is wild.
        /// </summary>
        public void InitProgress(int value, int size, double coins)
        {
            for (int i = 0; i < _steps.Length; i++)
            {
                _steps[i].PostStateMachineEvent(i < value ? "on" : "default");

                int pictureIndex = GetPictureIndex(i);
                if (pictureIndex >= 0)
                {
                    if (i < value)
                    {
                        _wildActivator.StaticToWild(pictureIndex);
                        _pictures[pictureIndex].PostStateMachineEvent("wild");
                    }
                    else
                    {
                        _wildActivator.StaticToDefault(pictureIndex);
                        _pictures[pictureIndex].PostStateMachineEvent("default");
                    }
                }
            }
        }

        public void Show()
        {
            _panel.PostStateMachineEvent("show");
        }

        public void Hide()
        {
            _panel.PostStateMachineEvent("hide");
            // Hiding also returns all wilds to default.
            _wildActivator.AllToDefault();
        }
        
        /// <summary>
        /// value is the progress after this spin and icons are the icons that added it, so icon i
        /// fills step value - icons.Count + i; for example value 5 with two icons fills steps 3 and
        /// 4. The list starts with an EmptyAction so it is never empty.
        /// </summary>
        public Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            var animations = new List<AbstractIntervalAction>() { new EmptyAction() };

            for (int i = 0; icons != null && i < icons.Count; i++)
            {
                if (i == 0)
                {
                    // Sent once, ahead of the first icon's animations.
                    animations.Add(new FuncAction(() => _eventAggregator.SendMessageAsync(new Events.SlotEvents.PopupIsOpened())));
                }

                int step = value - icons.Count + i;
                // A negative step stops the loop and starts only the animations queued so far.
                if (step < 0)
                {
                    return _actionLauncher.StartActionsAsync(animations);
                }

                var entity = _gameEnvironment.ReelEngine.GetStopedEntity(icons[i].Reel, icons[i].Line);
                // When no stopped entity is found at that reel and line, the flight is skipped but
                // the picture below is still handled.
                if (entity != null)
                {
                    animations.Add(ProgressPanelHelper.GetStartIconAction(_gameEnvironment, entity));
                    animations.Add(new FuncAction(() => _magicBall.Model.Position = _gameEnvironment.ReelEngine.GetIconMiddlePosition(entity)));
                    animations.Add(new FuncAction(() => _magicBall.PostStateMachineEvent("show")));
                    animations.Add(new MoveToObject(_magicBall, _steps[step]).WithInterpolateFunction(Vector2D.LinearInterpolation).WithDuration(625));
                    animations.Add(new FuncAction(() => _magicBallCollapse.Model.Position = _magicBall.Model.Position));
                    animations.Add(new FuncAction(() => _magicBall.PostStateMachineEvent("default")));
                    animations.Add(_magicBallCollapse.PostStateMachineEventAndWait("show"));
                    animations.Add(new FuncAction(() => _steps[step].PostStateMachineEvent("on")));
                    animations.Add(new FuncAction(() => _magicBallCollapse.PostStateMachineEvent("default")));
                    
                    // The prize plays its anim after every step except the last one.
                    if (step < _steps.Length - 1) //not last
                    {
                        animations.Add(_prize.PostStateMachineEventAndWait("anim"));
                        animations.Add(new FuncAction(() => _prize.PostStateMachineEvent("default")));
                    }
                }

                int picture = GetPictureIndex(step);
                if (picture >= 0)
                {
                    animations.Add(new FuncAction(() => _wildActivator.TransformToWild(picture)));
                    animations.Add(new FuncAction(() => _wildActivator.StaticToWild(picture)));
                    animations.Add(_pictures[picture].PostStateMachineEventAndWait("anim"));
                }
            }

            // Reaching size queues the prize's big_win after all flights.
            if (value == size) //big win
            {
                animations.Add(_prize.PostStateMachineEventAndWait("big_win"));
            }

            return _actionLauncher.StartActionsAsync(animations);
        }

        public void SetActive(bool isEnable)
        {
        }

        public void Skip()
        {
        }

        /// <summary>
        /// Returns the picture a step closes, or -1; with 3 steps per picture and 4 pictures, steps
        /// 2, 5 and 8 give pictures 0, 1 and 2, while step 11 would give the prize picture 3 and
        /// returns -1, as do all other steps.
        /// </summary>
        private int GetPictureIndex(int step)
        {
            if (step > 0 && (step + 1) % _stepsPerPicture == 0)
            {
                int pictureIndex = (step + 1) / _stepsPerPicture - 1;
                if (pictureIndex >= _pictures.Length - 1) //not last
                {
                    return -1;
                }

                return pictureIndex;
            }

            return -1;
        }
    }
}
