/*
 * Wraps each animated symbol icon in a new scene node that holds the icon's state animations. The
 * icon is moved under the wrap, and the wrap is added to the icon's former parent, which must be a
 * SceneObject. For each of the two states, the wrap collects a parallel action and registers it
 * under a key.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot109
{
	internal class Slot109IconModel : SymbolIconModel
	{
		private readonly string BASE_STATE_ID = string.Empty;
		private const string NUDGING_STATE_ID = "nudging";

		public Slot109IconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention,
			IList<Symbol> superSymbols, params FastString[] animationNames)
			: base(iconsScene, soundsScene, nameConvention, superSymbols, animationNames)
		{
		}

		protected override SceneObject CreateAnimatedSymbolWrap(Symbol symbol, SceneObject animatedIcon, FastString[] animationNames)
		{
			List<FastString> states = new List<FastString>();
			states.Add(FastString.Make(BASE_STATE_ID));
			states.Add(FastString.Make(NUDGING_STATE_ID));

			ReferenceModelSceneObject wrap = new ReferenceModelSceneObject(animatedIcon.Game, null);
			SceneObject animatedIconParent = animatedIcon.Parent as SceneObject;
			animatedIconParent.RemoveChild(animatedIcon);
			wrap.AddChild(animatedIcon);
			animatedIconParent.AddChild(wrap);

			foreach (FastString state in states)
			{
				ParallelAction action = wrap.CollectParallelAction(state);
				// The base state is stored twice: once as-is under FastString.Empty, and once
				// looped under "repeated". The nudging state is stored only in looped form.
				if (state == BASE_STATE_ID)
				{
					wrap.Actions.Add(FastString.Empty, action);
					wrap.Actions.Add("repeated", new RepeatAction(action));
				}
				else
					wrap.Actions.Add(state, new RepeatAction(action));
			}

			return wrap;
		}
	}
}
