/*
 * Shared base for WildMonkeys overlay animations. LoadVideoScene loads one video scene, attaches
 * it under the game scene and centers it. ShowVideoActions builds a play, wait, reset sequence
 * from a named node in that scene. StartActionAsync drives any action on a scene object's frame
 * pulse and returns a task that completes when the action reports Done. Dispose stops the last
 * started activator and detaches or disposes the video scene.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.Events;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot80
{

    internal class WildMonkeysAnimationBase
    {
        private const string PLAY_STATE = "play";
        private const string DEFAULT_STATE = "default";
        private const string ROOT_NODE = "root";
        protected readonly LoadContext _context;
        /// <summary>
        /// Holds the most recently started activator. It is cleared in the Done handler only if no
        /// newer activator has replaced it.
        /// </summary>
        private ActionActivator _actionActivator;
        protected readonly SceneObject _gameScene;
        private SceneObject _videoScene;

        protected WildMonkeysAnimationBase(LoadContext context)
        {
            _context = context;
            _gameScene = context.GameScene;
        }

        /// <summary>
        /// Returns an EmptyAction when the video node is missing. Otherwise the wait between
        /// posting "play" and "default" lasts as long as the enter action of the node's "play"
        /// state.
        /// </summary>
        protected AbstractIntervalAction ShowVideoActions(string scenePath, string videoId)
        {
            LoadVideoScene(scenePath);
            var video = _videoScene.BFSearch<SceneObject>(videoId);
            if (video == null)
            {
                return new EmptyAction();
            }
            return new SequenceAction(
                new FuncAction(() => video.PostStateMachineEvent(PLAY_STATE)),
                new EmptyAction().WithDuration(video.StateMachine.FindStateById(PLAY_STATE).EnterAction.Duration),
                new FuncAction(() => video.PostStateMachineEvent(DEFAULT_STATE)));
        }

        /// <summary>
        /// The scene is loaded at most once. Later calls reuse the same instance and do not add it
        /// to the game scene again.
        /// </summary>
        protected void LoadVideoScene(string scenePath)
        {
            if (_videoScene != null)
            {
                return;
            }
            _videoScene = SceneHelper.LoadScene(_context.ContentManager, _context.Game, scenePath, ROOT_NODE);
            _gameScene.AddChild(_videoScene);
            CorrectVideoPosition(_videoScene);
        }


        /// <summary>
        /// When a game scene exists, the video scene is only detached from it. It is disposed only
        /// when there is no game scene.
        /// </summary>
        public void UnLoadVideoScene()
        {
            if (_gameScene != null)
            {
                _gameScene.RemoveChild(_videoScene);
            }
            else
            {
                _videoScene.DisposeIfNotNull();
            }
        }

        /// <summary>
        /// The returned action sends a PopupIsOpened message through the event aggregator each time
        /// it runs.
        /// </summary>
        protected FuncAction GetHoldSpinButtonAction()
        {
            return new FuncAction(() =>
                _context.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>());
        }

        /// <summary>
        /// Subclasses can override this to place the video scene differently. The default centers
        /// it.
        /// </summary>
        protected virtual void CorrectVideoPosition(SceneObject videoScene)
        {
            Utils.CenterSceneFullPosition(videoScene);
        }

        /// <summary>
        /// Only one activator is kept; a second call before the first finishes replaces the field,
        /// and each Done handler stops only its own activator.
        /// </summary>
        public Task StartActionAsync(SceneObject obj, AbstractAction abstractAction)
        {
            // The task carries no value and completes with null once the action reports Done.
            var taskSource = new TaskCompletionSource<object>();
            var activator = new ActionActivator(obj.FramePulse, abstractAction);
            _actionActivator = activator;
            // The delegate is first declared as null so that the lambda can refer to itself when
            // it unsubscribes from Done.
            Action action = null;
            action = () =>
            {
                activator.Stop();
                if (_actionActivator == activator)
                {
                    _actionActivator = null;
                }
                abstractAction.Done -= action;
                // TrySetResult does not throw if the task has already completed.
                taskSource.TrySetResult(null);
            };
            abstractAction.Done += action;
            activator.Start();
            return taskSource.Task;
        }

        /// <summary>
        /// Only the activator currently held in the field is stopped. One that was replaced by a
        /// later StartActionAsync call keeps running until its own Done.
        /// </summary>
        public void Dispose()
        {
            if (_actionActivator != null)
            {
                _actionActivator.Stop();
            }
            UnLoadVideoScene();
        }

    }
}
