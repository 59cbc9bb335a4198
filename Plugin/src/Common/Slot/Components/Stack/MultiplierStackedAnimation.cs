/*
 * Extends the stacked-symbol animation so that each stacked scene object built by the base class
 * also shows its stack's multiplier, by posting a state named "x" plus the multiplier to the
 * object's "multiplier" child.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Entities;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.ReelEngineExtentions;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Components.Stack
{
    class MultiplierStackedAnimation:StackedAnimation
    {
		private const string MULTIPLIER_NAME = "multiplier";

		private const string MULTIPLIER_STATE_FORMAT = "x{0}";

		public MultiplierStackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder, SceneObject placeholder, Size slotSize, Vector2D iconBounds)
			: base(game, manager, sceneBuilder, placeholder, slotSize, iconBounds) { }

		protected override SceneObject CreateStackedSceneObject(Stack stack)
		{
			var sceneObject = base.CreateStackedSceneObject(stack);

			// When the base class builds no object, null is passed straight back to the caller.
			if (sceneObject == null)
				return sceneObject;

			var multiplier = sceneObject.FindById<SceneObject>(MULTIPLIER_NAME);
			// Scenes lacking the child or its state machine get the object back with no multiplier
			// state set.
			if (multiplier == null || multiplier.StateMachine == null)
				return sceneObject;
			// For example, a stack with multiplier 3 yields the state "x3".
			var multiplierState = string.Format(MULTIPLIER_STATE_FORMAT, stack.Multiplier);

			// The event is posted only when the scene defines a state for this multiplier, so
			// values without artwork are skipped.
			if (multiplier.StateMachine.FindStateById(multiplierState) != null)
				multiplier.PostStateMachineEvent(multiplierState);

			return sceneObject;
		}

	}
}
