/*
 * Animates a flying scene object over the reels. It replaces wild cells in the stopped result with
 * substitute entities as the scene object reaches each one. Load builds the flying scene inside a
 * fade overlay and records its start position. Initialize hooks three game-logic points. Entering
 * the next process resets the flyer, detaches the overlay and hides the high-id stopped entities.
 * Entering the stopping state shows every entity again. The stopping request's animation is built
 * lazily from the current spin result. That sequence fades in and flies to each qualifying cell,
 * substituting on arrival. It then flies back and hides.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.ReelEngineExtentions;
using static Plugin.Common.Slot.Events.ReelsEvents;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot53
{
	class Slot53SubstituteWildComponent : SubstituteWildComponent
	{
		private Vector2D _startPosition;
		private const int FlyDuration = 1200;
		private SceneObject _iconRendererObject;

		private IReelsConfig _reelConfig;

		private SceneObject _flyingScene;
		private FadeSceneObject _fadeObject;

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			base.ProcessEnvironment(environment);
			_iconRendererObject = (SceneObject)environment.AnimIconRenderObject;
			_reelConfig = environment.ReelConfig;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			var sceneRes = context.ContentManager.Load<SceneResource>("slot/lupa.object");
			_flyingScene = context.SceneBuilder.BuildSceneObject<SceneObject>("root", sceneRes);
			// The overlay is drawn first, at int.MinValue, and wraps the flying scene. Adding or
			// removing the overlay under the icon renderer shows or removes both at once.
			_fadeObject = new FadeSceneObject(_flyingScene.Game, null, 0.4f) { DrawOrder = int.MinValue };
			_fadeObject.AddChild(_flyingScene);
			// Both the return trip and the reset go back to this saved position.
			_startPosition = _flyingScene.Model.Position;
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);
			if (_fadeObject != null)
			{
				_fadeObject.Dispose();
			}
		}

		public override void Initialize()
		{
			// Resets state left over from the previous spin's fly sequence before the new spin
			// starts.
			_reelsGame.GameLogic.NextProcess.Entered += () =>
			{
				_flyingScene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
				_iconRendererObject.RemoveChild(_fadeObject, ComponentRemoveMode.RemoveIfUnused);
				_flyingScene.Model.Position = _startPosition;

				SetVisible(false);
			};

			_reelsGame.GameLogic.Stopping.Entering += () =>
			{
				foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
				{
					_reelsGame.ReelEngine.SetVisible(entity, true);
				}
			};
			_reelsGame.GameLogic.MakeRequestToStoppingNextProcess.Animation = new LazyAction(BuildFlyingAction);
		}

		private void SetVisible(bool visible)
		{
			// When the response has no current SpinResult, this falls back to the last spin
			// result. Only entities whose icon id is above 12 and that have a stopped entity are
			// changed.
			var viewReels = (_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).viewReels;
			for (var j = 0; j < viewReels.Count; ++j)
			{
				for (var i = 0; i < viewReels[j].Count; ++i)
				{
					var iconID = viewReels[j][i];
					var entity = _reelsGame.ReelEngine.GetStopedEntity(i, j);
					if (iconID > 12 && entity != null)
					{
						_reelsGame.ReelEngine.SetVisible(entity, visible);
					}
				}
			}
		}

		private AbstractIntervalAction BuildFlyingAction()
		{
			// Built lazily, so it reads the spin result available when the stopping request runs,
			// not when Initialize runs.
			var viewReels = (_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).viewReels;
			var actionList = new List<AbstractIntervalAction>();
			// The leading EmptyAction is a placeholder. A count above 1 later means at least one
			// cell needed a fly.
			actionList.Add(new EmptyAction());
			for (var j = 0; j < viewReels.Count; ++j)
			{
				for (var i = 0; i < viewReels[j].Count; ++i)
				{
					// These per-iteration copies exist because a C# lambda captures the for-loop
					// variable itself. Without them, every Done handler would see the final i and
					// j.
					var iReel = i;
					var jReel = j;
					var iconID = viewReels[j][i];
					if (iconID >= 12)
					{
						// The inner index i moves the target along X and the outer index j moves
						// it along Y, each in whole symbol sizes from the icon renderer's
						// position.
						var entityPosition = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X * i, _reelConfig.SymbolSize.Y * j);
						var action =
							new MoveToPosition(_flyingScene, entityPosition).WithInterpolateFunction(
								(a, b, t) => a + (b - a) * t).WithDuration(FlyDuration);
						// This is the cell's linear index. For example, with i = 1, j = 2 and
						// viewReels.Count = 5, pos is 11 and the substitute call receives 133.
						var pos = (i + j * viewReels.Count);
						action.Done += () =>
						{
							_reelsGame.ReelEngine.SubstituteEntity(iReel, jReel, iconID, pos + 122);
						};
						actionList.Add(action);
					}
				}
			}
			if (actionList.Count > 1)
			{
				// The start action goes before the placeholder, so the overlay is attached and
				// shown before the first move begins.
				actionList.Insert(0, BuildStartFlyingAction());
				var moveBackAction =
					new MoveToPosition(_flyingScene, _startPosition).WithInterpolateFunction(
						(a, b, t) => a + (b - a) * t).WithDuration(FlyDuration);
				moveBackAction.Done += () =>
				{
					_flyingScene.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
				};
				actionList.Add(moveBackAction);
			}
			return new SequenceAction(actionList);
		}

		private AbstractIntervalAction BuildStartFlyingAction()
		{
			var action = new EmptyAction();
			// The work runs on Beginning, so it happens when the sequence reaches this step, not
			// when it is built.
			action.Beginning += () =>
			{
				MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();
				_iconRendererObject.AddChild(_fadeObject);
				_flyingScene.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
			};
			return action;
		}
	}
}
