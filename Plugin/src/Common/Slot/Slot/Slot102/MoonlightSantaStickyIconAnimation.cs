/*
 * Manages sticky icon entities around free spins in this slot. After Load, the component hooks
 * game state events. Leaving init game with free spins pending recreates sticky entities without
 * animation. Leaving each free spin plays a timed sticky animation on the gold icons found in the
 * spin result. Leaving end-of-free-spins or entering a gift spin removes all sticky entities. The
 * animation helper creates the entities and times the animation, reading the reel engine through
 * the context given to its Load. The component's Load sets that context, so it must run before
 * Subscribe.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine.BaseGame;
using System.Linq;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Components.ProgressPanel;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaStickyIconAnimation
    {
        /// <summary>
        /// The one icon id used to create sticky entities and to look up the animation duration and
        /// sound.
        /// </summary>
        private readonly int _stickyIconId;
        private LoadContext _context;

        public MoonlightSantaStickyIconAnimation(int stickyIconId)
        {
            _stickyIconId = stickyIconId;
        }

        private ReelsEngine.ReelEngine ReelEngine { get { return _context.GameEnvironment.ReelEngine; } }

        public void Load(LoadContext context)
        {
            _context = context;
        }

        public List<Entity> CreateStickyIcons(IEnumerable<IconIndex> icons)
        {
            // Each icon position becomes one entity; positions for which the engine extension
            // returns null are dropped, so the list can be shorter than the input.
            return icons
                .Select(icon => ReelEngineExtentions.ReelEngineExtension.CreateStickyWildIconEntity(ReelEngine, icon.Reel, icon.Line, _stickyIconId))
                .Where(entity => entity != null)
                .ToList();
        }

        public AbstractIntervalAction StartStickyIcons(List<IconIndex> icons)
        {
            // Filled by the first step when the sequence runs, not when it is built, and read back
            // by the last step through the same closure.
            List<Entity> entites = null;
            // The icon's default action, keyed by the empty string, sets how long the middle step
            // waits.
            var duration = ReelEngine.IconModel.Icon(_stickyIconId).Actions[string.Empty].Duration;
            var sound = ReelEngine.IconModel.GetIconSound(_stickyIconId);
            // The steps create the entities, start their animations and the sound, wait one
            // animation length, then stop the sound and the animations. The entities are not
            // removed here; RemoveStickyIcons does that later.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                new FuncAction(() =>
                {
                    entites = CreateStickyIcons(icons);
                    foreach (var entity in entites)
                    {
                        ReelEngine.StartAnimation(entity, string.Empty);
                    }
                    sound.Play();
                }),
                new EmptyAction().WithDuration(duration),
                new FuncAction(() =>
                {
                    sound.Stop();
                    foreach (var entity in entites)
                    {
                        ReelEngine.StopAnimation(entity, string.Empty);
                    }
                })
            });
        }

        public void RemoveStickyIcons()
        {
            ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }
    }

    internal class MoonlightSantaStickyIconComponent : EnvironmentComponents.StickyIconComponent
    {
        private readonly MoonlightSantaStickyIconAnimation _animation;
        private readonly List<int> _goldSantaIcons;
        private LoadContext _loadContext;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private ActionActivator _animationActivator;

        public MoonlightSantaStickyIconComponent(List<int> goldSantaIcons, MoonlightSantaStickyIconAnimation animation)
        {
            _animation = animation;
            _goldSantaIcons = goldSantaIcons;
        }

        /// <summary>
        /// Falls back to the game response's last spin result whenever the wrapper's own spin
        /// result is null.
        /// </summary>
        protected Slots.Common.Plugin.Model.SpinResult SpinResult { get { return _loadContext.ResponseWrapper.SpinResult ?? _loadContext.ResponseWrapper.GameResponse.lastSpinResult; } }

        public override void Load(LoadContext context)
        {
            _loadContext = context;
            // Subscribe and Unsubscribe both use this machine, so Load has to run before
            // Subscribe.
            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _animation.Load(context);
        }

        public override void Subscribe()
        {
            _gameStateMachine.InitGame.Exited += InitGameOnExited;
            _gameStateMachine.FreeSpin.Exited += FreeSpinOnExited;
            _gameStateMachine.EndOfFreeSpins.Exited += EndOfFreeSpinsOnEntered;
            _gameStateMachine.GiftSpin.Entered += EndOfFreeSpinsOnEntered;
        }

        private void InitGameOnExited()
        {
            // Sticky entities are recreated only when the init response carries free spins, and
            // here they get no animation or sound.
            if (_gameStateMachine.InitGame.CurrentResponse.FreeSpins.Count > 0)
            {
                var icons = ProgressPanelHelper.FindRestoredIcons(SpinResult, (System.Func<int, bool>)null);
                if (icons != null && icons.Count > 0)
                {
                    _animation.CreateStickyIcons(icons);
                }
            }
        }

        private void FreeSpinOnExited()
        {
            // Only icons whose ids are in the gold list become sticky after a free spin.
            var icons = ProgressPanelHelper.FindRestoredIcons(SpinResult, _goldSantaIcons);
            if (icons != null && icons.Count > 0)
            {
                var animation = _animation.StartStickyIcons(icons);
                // The activator advances on the scene's frame pulse; ActionOnDone detaches itself
                // and clears this field once the action completes.
                _animationActivator = new ActionActivator(_loadContext.Scene.FramePulse, animation);
                _animationActivator.Action.Done += ActionOnDone;
                _animationActivator.Start();
            }
        }

        private void ActionOnDone()
        {
            // Detaching before clearing the field means a later free spin attaches its handler to
            // a fresh activator only.
            _animationActivator.Action.Done -= ActionOnDone;
            _animationActivator = null;
        }

        private void EndOfFreeSpinsOnEntered()
        {
            // Shared by the end-of-free-spins and gift spin handlers, so sticky entities are
            // cleared when either happens.
            _animation.RemoveStickyIcons();
        }

        public override void Unsubscribe()
        {
            // Lets Unsubscribe run safely when Load never set the state machine.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.InitGame.Exited -= InitGameOnExited;
                _gameStateMachine.EndOfFreeSpins.Exited -= EndOfFreeSpinsOnEntered;
                _gameStateMachine.FreeSpin.Exited -= FreeSpinOnExited;
                _gameStateMachine.GiftSpin.Entered -= EndOfFreeSpinsOnEntered;
            }
        }
    }
}
