/*
 * Plays the surprise-wild feature. It loads a scene, plays the show state of its tower and oil
 * objects, and part of the way through turns every reported wild position that is not already a
 * wild into the featured wild icon. It then removes the sticky icons and unloads the scene.
 * Initialize must run before BuildAnimation, because it sets the engine, the icon model, the
 * drawable component index, the feature holder and half the featured wild animation's duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.ReelEngineExtentions;

namespace Plugin.Common.Slot.Slot.Slot105
{
	class TexasOilSurpriseWildsAmimationBuilder
	{
		/// <summary>
		/// Icon changes start at this fraction of the tower's show duration. For example, a 2
		/// second show starts them at 1.4 seconds.
		/// </summary>
		private const float TIME_PERCENT = 0.7f;
		private const string SHOW_STATE = "show";
		private const string SCENE_PATH = "slot/feature/scene.object";
		private const string FEATURE_HOLDER = "feature_holder";
		private const string OIL = "oil";
		private const string TOWER = "tower";

		private readonly LoadContext _context;
		private readonly SceneObject _gameScene;
		private float _halfWildIconAnimDuration;
		private IIconModel _iconModel;
		private ReelEngine _reelEngine;
		private BaseReelsGame _reelsGame;
		private Index _drawableIndex;
		private SceneObject _featureHolder;
		private SceneObject _videoScene;

		public TexasOilSurpriseWildsAmimationBuilder(LoadContext context)
		{
			_context = context;
			_gameScene = context.GameScene;
		}

		public void Initialize(BaseReelsGame reelsGame)
		{
			_reelsGame = reelsGame;
			_reelEngine = reelsGame.ReelEngine;
			_iconModel = _context.GameEnvironment.IconModel;
			_drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
			// The drawable swap waits for half of the featured wild's default action, which is
			// keyed by the empty string, after the sticky wild is created.
			_halfWildIconAnimDuration = _iconModel.Icon(TexasOilConstants.FEATURED_WILD_ICON_INDEX).Actions[string.Empty].Duration/2;
			_featureHolder = _context.GameScene.BFSearch<SceneObject>(FEATURE_HOLDER);
		}

		protected AbstractIntervalAction ShowFeatureActions(SpinResponse response)
		{
			LoadVideoScene(SCENE_PATH);

			// If no scene could be loaded, the feature plays nothing.
			if (_videoScene == null)
				return new EmptyAction();

			var tower = _videoScene.BFSearch<SceneObject>(TOWER);
			var oil = _videoScene.BFSearch<SceneObject>(OIL);
			CorrectOilPosition(oil);

			return new SequenceAction(
				new ParallelAction(
					tower.PostStateMachineEventAndWait(SHOW_STATE),
					oil.PostStateMachineEventAndWait(SHOW_STATE),
					new SequenceAction(
						new EmptyAction().WithDuration(tower.FindStateDuration(SHOW_STATE)*TIME_PERCENT),
						GetTransformIconAnimation(response)
						)
					),
				new FuncAction(() => _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities(), true), 
				new FuncAction(UnLoadVideoScene, true)
				);
		}

		/// <summary>
		/// The oil object moves under the feature holder at its origin, so UnLoadVideoScene
		/// disposes it with the holder's children and not with the scene.
		/// </summary>
		private void CorrectOilPosition(SceneObject oil)
		{
			_videoScene.RemoveChild(oil);
			_featureHolder.AddChild(oil);
			oil.Model.Position = Vector2D.Zero;
		}

		private AbstractIntervalAction GetTransformIconAnimation(SpinResponse response)
		{
			int reelCount = response.ViewReels.Count;
			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(response.WildPositions.Count);
			foreach (int index in response.WildPositions)
			{
				int reelIndex = index%reelCount;
				int lineIndex = index/reelCount;
				if (response.ViewReels[reelIndex][lineIndex] != TexasOilConstants.WILD_ICON_INDEX)
				{
					// The entity is fetched while the plan is being built, so the delayed Set
					// changes that same entity.
					Entity iconEntity = _reelEngine.GetStopedEntity(reelIndex, lineIndex);
					actions.Add(new ParallelAction(
						new FuncAction(() => _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex,
							TexasOilConstants.FEATURED_WILD_ICON_INDEX, _iconModel), true),
						new SequenceAction(new EmptyAction().WithDuration(_halfWildIconAnimDuration),
							new FuncAction(() => iconEntity.Set(_drawableIndex, TexasOilConstants.FEATURED_WILD_ICON_INDEX), true))
						));
				}
			}

			return new ParallelAction(actions);
		}

		public AbstractIntervalAction BuildAnimation(SpinResponse response)
		{
			return ShowFeatureActions(response);
		}

		protected void LoadVideoScene(string scenePath)
		{
			// A scene that is already loaded is reused. UnLoadVideoScene clears the field, so the
			// next feature loads the scene again.
			if (_videoScene != null)
			{
				return;
			}

			_videoScene = SceneHelper.LoadScene(_context.ContentManager, _context.Game, scenePath, "root");

			_gameScene.AddChild(_videoScene);
			_videoScene.DrawOrder = Int32.MaxValue;

			_videoScene.Model.Position = _featureHolder.Model.WorldPosition;
		}


		public void UnLoadVideoScene()
		{
			if (_featureHolder != null)
			{
				_featureHolder.RemoveAllChildren(ComponentRemoveMode.DetachAndDispose);
			}
			if (_gameScene != null)
			{
				_gameScene.RemoveChild(_videoScene, ComponentRemoveMode.DetachAndDispose);
			}
			_videoScene = null;
		}
	}
}
