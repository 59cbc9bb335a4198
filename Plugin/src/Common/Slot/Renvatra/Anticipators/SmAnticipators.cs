/*
 * Drives reel anticipation effects through the state machines of scene objects. The environment
 * component looks up per-column "reel_k" objects under a video container and a background
 * anticipation container, and adds them to the tickable. For each configured anticipation icon, it
 * wraps a video activator and a background activator in one composite activator. Each activator
 * posts a numbered start state or the "default" state to a reel's object. It also shows or resets
 * a numbered render icon in its container, which it finds once and then caches.
 */
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using Evtero;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Renvatra.Anticipators
{
	/// <summary>
	/// Maps animation numbers to state and object names; for animation 2 the start state is
	/// "icon_2" and the render icon is "render_2".
	/// </summary>
	public class SmAnticipationNameConvention : IReelAnimationNameConvention
	{
		public FastString GetIconName (int iconIndex)
		{
			return FastString.Make (string.Empty);
		}

		public FastString GetStartStateName (int animationNum)
		{
			return FastString.Make ("icon_" + animationNum);
		}

		public FastString GetStopStateName ()
		{
			return FastString.Make ("default");
		}

		public FastString GetRenderIconName (int animationNum)
		{
			return FastString.Make ("render_" + animationNum);
		}
	}

	internal class SmAnticipatorActivator : IReelAnimationActivator
	{
		/// <summary>
		/// Indexed by reel number. An entry is null when its column object was not found or its
		/// container was missing, and reels with a null entry get no state event.
		/// </summary>
		private readonly IList<SceneObject> _anticipators;
		private readonly SmAnticipationNameConvention _nameConvention;

		private readonly SceneObject _anticipatorContainer;
		/// <summary>
		/// Keyed by animation number. A failed search stores null as well, so a missing render icon
		/// is searched for only once.
		/// </summary>
		private readonly Dictionary<int, SceneObject> _renderIconsCache = new Dictionary<int, SceneObject>();

		public SmAnticipatorActivator(IList<SceneObject> anticipators, SceneObject anticipatorContainer ,SmAnticipationNameConvention nameConvention)
		{
			_anticipators = anticipators;
			_nameConvention = nameConvention;
			_anticipatorContainer = anticipatorContainer;
		}

		public ReelEngine Engine
		{
			get;
			set;
		}

		public void Deinitialize ()
		{
		}

		/// <summary>
		/// A reel that is out of range or null gets no state event, but the render icon is still
		/// shown, so the container effect plays even when the reel has no anticipator.
		/// </summary>
		public void Start (int reelNum, int iconPosition, int iconIndex, int animationNum) 
		{
			if (_anticipators != null && 
				reelNum < _anticipators.Count &&
				_anticipators[reelNum] != null)
				_anticipators[reelNum].StateMachine.PostEvent(
					new ParamEvent<FastString>(_nameConvention.GetStartStateName(animationNum)));
			EnableRenderAnticipation(animationNum, true);
		}

		/// <summary>
		/// Mirrors Start by posting "default" to the reel and resetting the render icon to
		/// "default".
		/// </summary>
		public void Stop (int reelNum, int iconPosition, int iconIndex, int animationNum) 
		{
			if (_anticipators != null &&
				reelNum < _anticipators.Count &&
				_anticipators[reelNum] != null)
				_anticipators[reelNum].StateMachine.PostEvent(
					new ParamEvent<FastString>(_nameConvention.GetStopStateName()));
			EnableRenderAnticipation(animationNum, false);
		}

		/// <summary>
		/// Reads the duration of the action stored under the start state name, for example "icon_1"
		/// for animation 1. Returns 0 when the reel, its object or that action is absent.
		/// </summary>
		public float AnimationDuration (int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			Evtero.Actions.AbstractIntervalAction anticipatorAction;
			if (reelNumber < _anticipators.Count &&
				_anticipators [reelNumber] != null &&
				_anticipators [reelNumber].Actions.TryGetValue (_nameConvention.GetStartStateName (animationNumber), out anticipatorAction))
			{
				return anticipatorAction.Duration;
			}
			return 0f;
		}

		private void EnableRenderAnticipation(int animationNum, bool enable)
		{
			// This guard is required because GetRenderIcon searches the container without checking
			// it for null.
			if (_anticipatorContainer != null)
			{
				var renderAnticipation = GetRenderIcon(animationNum);
				if(renderAnticipation != null)
					renderAnticipation.StateMachine.PostEvent(new ParamEvent<FastString>(enable ? FastString.Make("show") : FastString.Make("default")));
			}
		}

		private SceneObject GetRenderIcon(int iconNumber)
		{
			SceneObject renderIcon;
			if (_renderIconsCache.TryGetValue(iconNumber, out renderIcon))
			{
				return renderIcon;
			}

			renderIcon = _anticipatorContainer.BFSearch<SceneObject>(_nameConvention.GetRenderIconName(iconNumber));
			_renderIconsCache[iconNumber] = renderIcon;
			
			return renderIcon;
		}
	}

	internal class SmAntipatorsActivatorComponent : EnvironmentComponent
	{
		public override void ProcessEnvironment (MachineEnvironment environment)
		{
			var tickable = environment.Tickable;
			var slotScene = environment.SlotScene; //场景对象的根对象，通过BFSearch找到为止
			var slotCols = environment.SlotParams.SlotColumns;
			var anticipationIcons = environment.ReelsGame.GameConfig.AnticipationConfig.AnticipationIcons;
			var patnAnticipators = new List<IReelAnimationActivator>();

			var bgAnticipatorContainer = slotScene.BFSearch<SceneObject>(NameConvention.Slot.BgAnticipationContainer);
			var videoAnticipatorContainer = slotScene.BFSearch<SceneObject>(NameConvention.Slot.VideoAnticipationContainer);

			// Builds one composite activator per anticipation icon entry, so the list index
			// follows AnticipationIcons. Every pass repeats the searches and AddChild calls for
			// the same columns.
			for (int i = 0; i < anticipationIcons.Length; i++)
			{
				// These arrays stay full of nulls when a container is missing, and the activators
				// then treat every reel as having no anticipator.
				var anticipationBgObjects = new SceneObject[slotCols];
				var anticipationVideoObject = new SceneObject[slotCols];

				if (bgAnticipatorContainer != null)
				{
					for (int k = 0; k < slotCols; k++)
					{
						anticipationBgObjects[k] = bgAnticipatorContainer.BFSearch<SceneObject> ("reel_" + k);
						tickable.AddChild (anticipationBgObjects[k]);
					}
				}

				if (videoAnticipatorContainer != null)
				{
					for (int k = 0; k < slotCols; k++)
					{
						anticipationVideoObject[k] = videoAnticipatorContainer.BFSearch<SceneObject> ("reel_" + k);
						tickable.AddChild (anticipationVideoObject[k]);
					}
				}

				// The video activator is passed to the composite first and the background
				// activator second.
				patnAnticipators.Add(new CompositeReelAnimationActivator(
					new SmAnticipatorActivator(anticipationVideoObject, videoAnticipatorContainer ,new SmAnticipationNameConvention()),
					new SmAnticipatorActivator(anticipationBgObjects, bgAnticipatorContainer, new SmAnticipationNameConvention())));
			}
			environment.AnticipatorActivator = patnAnticipators;
		}
	}
}
