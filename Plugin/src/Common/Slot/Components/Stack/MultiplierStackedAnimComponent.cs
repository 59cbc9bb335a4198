/*
 * Shows the scene object with id "multiplier", labelled with a stack's multiplier, while that
 * stack's animation plays. CreateStack records the multiplier for each server stack that carries
 * one, keyed by the stack the base class creates. OnAnimStarted places the object from the
 * placeholder position and symbol size read in Initialize, shows it and posts an "x" event with
 * the value. OnAnimEnded hides it and drops the stack's entry.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Components.Stack
{
	class MultiplierStackedAnimComponent : StackedAnimationComponent
	{
		/// <summary>
		/// This is keyed by the Stack instance returned from base CreateStack. Adding the same
		/// instance twice makes Dictionary.Add throw.
		/// </summary>
		private Dictionary<Stack, int> _stackedMultipliers = new Dictionary<Stack, int>();

		private const string MULTIPLIER_NAME = "multiplier";

		private SceneObject _multiplier;

		private Vector2D _iconBounds;
		private Vector2D _startPosition;

		public override void Initialize()
		{
			base.Initialize();

			// Each lookup is guarded. Missing config or placeholder leaves the vectors at their
			// defaults, and a missing scene leaves _multiplier null, which turns off the display.
			if (_loadContext != null)
			{
				if (_loadContext.ReelsGame != null && _loadContext.ReelsGame.ReelEngine != null && _loadContext.ReelsGame.ReelEngine.ReelConfig != null)
				{
					_iconBounds = _loadContext.ReelsGame.ReelEngine.ReelConfig.SymbolSize;
				}

				if (_loadContext.GameScene != null)
				{
					_multiplier = _loadContext.GameScene.FindById<SceneObject>(MULTIPLIER_NAME);

					var placeHolder = _loadContext.GameScene.FindById<SceneObject>(PLACEHOLDER_NAME);
					if (placeHolder != null)
					{
						_startPosition = placeHolder.Model.Position;
					}
				}
			}
		}

		protected override Stack CreateStack(ISuperStack servStack)
		{
			var stack = base.CreateStack(servStack);
			// Only SuperStackWithMultiplier stacks get an entry, and other stacks animate without
			// the multiplier.
			var stackWithMult = servStack as SuperStackWithMultiplier;

			if (stackWithMult != null)
			{
				_stackedMultipliers.Add(stack, stackWithMult.multiplier);
			}

			return stack;
		}

		protected override void OnAnimStarted(Stack stack)
		{
			base.OnAnimStarted(stack);

			if (_multiplier == null)
				return;

			int multiplier = 0;
			if (_stackedMultipliers.TryGetValue(stack, out multiplier))
			{
				// The offset is the stack's end cell, first position plus size, multiplied by the
				// symbol size and added to the placeholder position. For example, a stack starting
				// at reel 1 with width 2 gives 3 horizontally.
				var iconSize = new Vector2D(stack.FirstIconPos.Width + stack.Size.Width,
					stack.FirstIconPos.Height + stack.Size.Height);

				_multiplier.Model.Position = _startPosition + (_iconBounds * iconSize);
				_multiplier.Visible = true;
				// For multiplier 3 this posts "x3".
				_multiplier.PostStateMachineEventAsync(string.Format("x{0}", multiplier));
			}
		}

		protected override void OnAnimEnded(Stack stack)
		{
			base.OnAnimEnded(stack);

			if (_multiplier != null)
			{
				_multiplier.Visible = false;
			}

			// The entry is removed once the animation ends, so finished stacks are not kept.
			_stackedMultipliers.Remove(stack);
		}

		public override void Dispose()
		{
			base.Dispose();
			_multiplier = null;
			_stackedMultipliers = null;
		}
	}
}
