/*
 * Load only stores the context; Initialize then finds the stack placeholder in the game scene,
 * builds the StackedAnimation and StackedAdditionAnim, and subscribes to the reels game's slot
 * stop. Each stop hands the response's spin result to StartAnimations. StartAnimations turns every
 * super stack into a start hook, its scene animation and an end hook, chains them into one
 * sequence ending with OnAnimationEnded, and runs it on the scene's frame pulse. One sequence runs
 * at a time; Dispose stops it and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components.Stack
{
    /// <summary>
    /// Plays the super stacks of a spin result one after another once the slot stops; the wins of
    /// the lines through a stack animate on the reels while it plays.
    /// </summary>
    public class StackedAnimationComponent : SlotComponent
    {
        protected const string PLACEHOLDER_NAME = "stack_anim_pos";

        protected LoadContext _loadContext;

        private StackedAnimation _stackedAnimation;
        private StackedAdditionAnim _additionAnimation;
        private ActionActivator _activator;

        /// <summary>
        /// Raised when the last stack of a result has played.
        /// </summary>
        public event Action OnAnimationEnded;

        public override void Load(LoadContext context)
        {
            _loadContext = context;
        }

        public override void Initialize()
        {
            // Without a context or reels game nothing is built, so _stackedAnimation stays null
            // and StartAnimations returns false.
            if (_loadContext == null || _loadContext.ReelsGame == null)
            {
                return;
            }
            var reelEngine = _loadContext.ReelsGame.ReelEngine;
            var reelConfig = reelEngine.ReelConfig;
            // A missing scene or placeholder is passed on as null; StackedAnimation then gives
            // empty actions, so each stack's start and end hooks still run.
            var placeholder = _loadContext.GameScene != null ? _loadContext.GameScene.FindById<SceneObject>(PLACEHOLDER_NAME) : null;
            _stackedAnimation = CreateStackedAnimation(_loadContext.Game, _loadContext.ContentManager, _loadContext.SceneBuilder, placeholder,
                new Size((int)reelConfig.SlotSize.X, (int)reelConfig.SlotSize.Y), reelConfig.SymbolSize);
            // The addition animation gets the wild icons' indexes, or an empty list when the
            // parameters name none.
            var wilds = _loadContext.SlotParams.WildIcons != null
                ? _loadContext.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList()
                : new List<int>();
            _additionAnimation = CreateStackedAdditionAnimation(reelEngine, wilds);
            _loadContext.ReelsGame.OnSlotStop += OnSlotStop;
        }

        protected virtual StackedAnimation CreateStackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder, SceneObject placeholder, Size slotSize, Vector2D iconBounds)
        {
            return new StackedAnimation(game, manager, sceneBuilder, placeholder, slotSize, iconBounds);
        }

        protected virtual StackedAdditionAnim CreateStackedAdditionAnimation(ReelEngine reelsEngine, List<int> wilds)
        {
            return new StackedAdditionAnim(reelsEngine, wilds);
        }

        protected void OnSlotStop()
        {
            if (_loadContext.ResponseWrapper != null)
            {
                StartAnimations(_loadContext.ResponseWrapper.SpinResult);
            }
        }

        /// <summary>
        /// False when the result has no super stacks, so nothing plays and OnAnimationEnded is not
        /// raised.
        /// </summary>
        public bool StartAnimations(SpinResult result)
        {
            if (_stackedAnimation == null || result == null || result.superStacks == null || result.superStacks.Count == 0)
            {
                return false;
            }
            // A new result replaces a sequence still running from an earlier one rather than
            // playing over it.
            StopAnimations();
            // The addition animation gets the result before any stack's start hook can reach it.
            _additionAnimation.SetLastResponse(result);

            var actions = new List<AbstractIntervalAction>();
            foreach (var superStack in result.superStacks)
            {
                // stack is declared inside the loop, so each pair of hooks captures its own stack.
                var stack = CreateStack(superStack);
                actions.Add(new FuncAction(() => OnAnimStarted(stack)));
                actions.Add(_stackedAnimation.CreateAction(stack));
                actions.Add(new FuncAction(() => OnAnimEnded(stack)));
            }
            // Raised once, after the last stack's end hook.
            actions.Add(new FuncAction(() => OnAnimationEnded.SafeInvoke()));

            _activator = new ActionActivator(_loadContext.GameScene.FramePulse, new SequenceAction(actions));
            _activator.Start();
            return true;
        }

        /// <summary>
        /// The stack covers the cells of its positions (numbered line by line); its size and first
        /// cell are counted in reels (Width) and lines (Height).
        /// </summary>
        protected virtual Stack CreateStack(ISuperStack servStack)
        {
            var columns = _loadContext.SlotParams.SlotColumns;
            var reels = servStack.positions.Select(position => position % columns).ToList();
            var lines = servStack.positions.Select(position => position / columns).ToList();
            // Stacks without a multiplier get 0.
            var withMultiplier = servStack as SuperStackWithMultiplier;
            return new Stack
            {
                IconId = servStack.leadIconId,
                Multiplier = withMultiplier != null ? withMultiplier.multiplier : 0,
                FirstIconPos = new Size(reels.Min(), lines.Min()),
                Size = new Size(reels.Max() - reels.Min() + 1, lines.Max() - lines.Min() + 1)
            };
        }

        protected virtual void OnAnimStarted(Stack stack)
        {
            _additionAnimation.OnAnimStarted(stack);
        }

        protected virtual void OnAnimEnded(Stack stack)
        {
            _additionAnimation.OnAnimEnded(stack);
        }

        private void StopAnimations()
        {
            // Stopping drops the activator, so a second call, or Dispose, does nothing.
            if (_activator != null)
            {
                _activator.Stop();
                _activator = null;
            }
        }

        public override void Dispose()
        {
            StopAnimations();
            if (_loadContext != null && _loadContext.ReelsGame != null)
            {
                _loadContext.ReelsGame.OnSlotStop -= OnSlotStop;
            }
            if (_additionAnimation != null)
            {
                _additionAnimation.Dispose();
            }
            // Clearing the event releases every subscriber.
            OnAnimationEnded = null;
            base.Dispose();
        }
    }
}
