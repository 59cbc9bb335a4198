/*
 * After a winning spin, looks for at least three adjacent reels, each filled top to bottom by a
 * single symbol, with wild id 2 matching anything. For such a run it loads a scene whose path
 * comes from a pattern, and places it under "stack_anim_pos" shifted to the run's first reel. The
 * component is set up in stages: ProcessEnvironment supplies the reel config, Load stores the
 * context, and Initialize finds the anchor and hooks OnSpin to MakeRequest.Entering. OnSpin
 * destroys the object when the next request starts. During auto or free spins, Run holds the
 * awaiter until the "play" state exits. The two action methods give the plan builder a play step
 * or a wait of the same length.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame;
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot73
{
	/// <summary>
	/// Id is the symbol, Width the number of consecutive reels, Reel the index of the first reel in
	/// the run.
	/// </summary>
	class BigIconData
	{
		public int Id;
		public int Width;
		public int Reel;
	}
	/// <summary>
	/// Плагин констуирующий BigIcon-объект и его анимацию
	/// </summary>
    class Slot73BigIconsComponent : EnvironmentComponent, IRunnerComponent
    {
		SceneBuilder _sceneBuilder;
        ReelsEngine.IReelsConfig _reelConfig;
        SceneObject _iconRendererObject;
        IContentManager _contentManager;
		GraphicsSlotGame<BaseReelsGame> _gameScene;
		ResponseWrapper _responseWrapper;
		BaseReelsGame _reelsGame;

		SceneObject _scene;
		LoadContext _loadContext;

        Vector2D _iconSize;
        SceneObject _bigIconAnimationPosition;

		/// <summary>
		/// Специальная иконка которую либо заменяет wild, либо собирается из символов
		/// вторая собирается из двух первых
		/// </summary>
		BigIconData _bigIconData;
        SceneObject _animatedObject;
		/// <summary>
		/// Formatted with {0} = Id + 1 and {1} = Width.
		/// </summary>
		string _scenePathPattern;

		/// <summary>
		/// A wild cell matches any symbol, both within a column and between neighbouring columns.
		/// </summary>
		const int WILD_ICON_ID = 2;

		public Slot73BigIconsComponent(string scenePathPattern)
		{
			_scenePathPattern = scenePathPattern;
		}

        public override void ProcessEnvironment (MachineEnvironment environment)
        {
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

		public override void Load (LoadContext context)
		{
			base.Load (context);
			_scene = context.Scene;
			_reelsGame = context.ReelsGame;
			_responseWrapper = context.ResponseWrapper;
			_gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
			_sceneBuilder = context.SceneBuilder;
			_contentManager = context.ContentManager;
			_loadContext = context;
        }

        public override void Initialize()
        {
            base.Initialize();
            _bigIconAnimationPosition = _gameScene.FindById<SceneObject>("stack_anim_pos");
            // Removed again in Unsubscribe.
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            if(_loadContext != null)
            {
                // Gives the per-reel horizontal offset; it stays a default vector if no load
                // context was stored.
                _iconSize = _loadContext.ReelsGame.ReelEngine.ReelConfig.SymbolSize;
            }
        }

        public override void Unsubscribe()
        {
            if(_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }

            _reelsGame = null;
            base.Unsubscribe();
        }

		public override void Unload (LoadContext context)
		{
			_scene = null;
			_responseWrapper = null;
			_gameScene = null;
			_sceneBuilder = null;
			_contentManager = null;
			_reelConfig = null;
			_iconRendererObject = null;
            _bigIconAnimationPosition = null;
            _animatedObject = null;
			base.Unload (context);
		}

        void OnSpin()
        {
            if(_animatedObject == null)
            {
                return;
            }
            // The state machine is returned to "default" before the object is destroyed and the
            // reference cleared.
            _animatedObject.PostStateMachineEventAsync("default");
            _bigIconAnimationPosition.RemoveChild(_animatedObject, ComponentRemoveMode.Destroy);
            _animatedObject = null;
        }

        /// <summary>
        /// Включаем анимацию BigIcon-объекта
        /// </summary>
        public virtual void Run(Awaiter<bool> awaiter = null)
        {
			if(_responseWrapper == null)
			{
				return;
			}
			
			SpinResult spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;

			// A spin without win lines stops here, so nothing new is detected or built.
			if(spinResult.winLines.Count == 0)
			{
				return;
			}

			FindBigIcon(spinResult.viewReels);

            BuildSpecialObjects();

            // Without an awaiter the object is built but not played here; RunRegularAnimation can
            // play it instead.
            if(_animatedObject == null || awaiter == null)
            {
                return;
            }

            // Outside auto and free spins the object stays built but unplayed, and the awaiter is
            // not held.
            if(!_gameScene.SlotStateListener.IsAutoSpins && !_gameScene.SlotStateListener.IsFreeSpins)
            {
                return;
            }

            // Balanced by the Release that runs when the "play" state exits.
            awaiter.AddRef();

            AbstractState play = _animatedObject.StateMachine.FindStateById("play");
            Action call = null;
            call = () =>
            {
                awaiter.Release();
            };

            play.Exited += call;

            _animatedObject.PostStateMachineEventAsync("play");
        }

		public AbstractIntervalAction RunRegularAnimation ()
		{
			if(_animatedObject == null)
			{
				return new EmptyAction();
			}

			State play = _animatedObject.StateMachine.FindStateById<State>("play");

			// The step lasts as long as the "play" state's enter action.
			return new TimedAction(new FuncAction(() => _animatedObject.PostStateMachineEventAsync("play")),
											play.EnterAction.Duration);
		}

        /// <summary>
        /// Возвращает длительность анимации BigIcon-объекта. Если BigIcon-объекта нет, то возвращает пустое действие
        /// </summary>
        public AbstractIntervalAction BigIconAnimationDuration()
        {
            if(_animatedObject == null)
            {
                return new EmptyAction();
            }

            State play = _animatedObject.StateMachine.FindStateById<State>("play");

            return new TimedAction(new EmptyAction(), play.EnterAction.Duration);
        }

        /// <summary>
        /// В зависимости от типа BigIcon-объекта, создает его анимированный вариант, позиционирует
        /// </summary>
        void BuildSpecialObjects()
        {
			if(_bigIconData == null)
			{
				return;
			}
			
			SceneResource resource = _contentManager.Load<SceneResource>(BuildScenePath(_bigIconData));
            _animatedObject = _sceneBuilder.BuildSceneObject<SceneObject>("root", resource);

            if(_animatedObject == null)
            {
                return;
            }

            _bigIconAnimationPosition.AddChild(_animatedObject);

            // Example: with a symbol width of 100 and a run starting at reel 2, X is 200.
            _animatedObject.Model.Position = new Vector2D(_iconSize.X * _bigIconData.Reel, 0);
        }

		string BuildScenePath(BigIconData data)
		{
			return string.Format(_scenePathPattern, data.Id + 1, data.Width);
		}
		/// <summary>
		/// Столбы с корректными идентификаторами.
		/// если стобец некорректен(нет в наличии цельного тех же либо wilds) то соответствующий элемент
		/// будет содержать -1. Например {4,2,2,4,-1} - есть фрагмент3 в первом столбу, есть фрагмент5
		/// в сраднем столбу, фрагмента5 в последнем нет.
		/// </summary>
		void FindBigIcon(List<List<int>> viewReels)
		{
			// With no view reels the previous _bigIconData is kept.
			if(viewReels == null)
			{
				return;
			}
			int[] iconIds = new int[_reelConfig.ReelCount];
			for(int i = 0; i < _reelConfig.ReelCount; ++i)
			{
				iconIds[i] = CheckRow(viewReels, i);
			}

			_bigIconData = CreateBigIconData(iconIds);
		}

		/// <summary>
		/// Returns the first run of at least three reels whose final id is 2 or more. A run that
		/// starts on a wild adopts the next id of 2 or more. Trace of {4,2,2,4,-1}: it starts at
		/// reel 0 with 4, two wilds and another 4 raise the width to 4, and -1 ends the run, so the
		/// result is Reel 0, Id 4, Width 4. For {2,5,5,-1,-1} the starting wild becomes 5, giving
		/// Reel 0, Id 5, Width 3.
		/// </summary>
		BigIconData CreateBigIconData(int[] iconId)
		{
			int reelId = 0;
			int width = 1;
			int lastIconId = -1;
			for(int i = 0; i < iconId.Length; )
			{
				lastIconId = iconId[i];
				reelId = i;
				i++;
				// Ids 0 and -1 cannot start a run.
				if(lastIconId < 1)
				{
					continue;
				}

				for(int j = i; j < iconId.Length; ++j)
				{
					if(lastIconId == WILD_ICON_ID && iconId[j] >= WILD_ICON_ID)
					{
						lastIconId = iconId[j];
					}

					if(iconId[j] == WILD_ICON_ID || iconId[j] == lastIconId)
					{
						width++;
						i = j + 1;
					}
					else
					{
						if(width >= 3 && lastIconId >= WILD_ICON_ID)
						{
							return new BigIconData(){Reel = reelId, Id = lastIconId, Width = width};
						}

						width = 1;
						break;
					}
				}
			}

			// Covers a run that reaches the last reel without meeting a mismatch.
			if(width < 3 || lastIconId < WILD_ICON_ID)
			{
				return null;
			}
			return new BigIconData(){Reel = reelId, Id = lastIconId, Width = width};
		}

		/// <summary>
		/// Indexes viewReels as [line][reel]. It returns the column's one non-wild id if every
		/// other cell holds it or a wild, 2 if the column is all wilds, and -1 on a mismatch. With
		/// LineCount 3, [2,5,5] gives 5 and [5,2,6] gives -1.
		/// </summary>
		int CheckRow(List<List<int>> viewReels, int reelId)
		{
			int toReturn = -1;
			for(int i = 0; i < _reelConfig.LineCount; ++i)
			{
				toReturn = viewReels[i][reelId];
				if(toReturn == WILD_ICON_ID)
				{
					continue;
				}

				i++;
				if(i == _reelConfig.LineCount)
				{
					return toReturn;
				}

				for(int j = i; j < _reelConfig.LineCount; ++j)
				{
					// Moves i along so that, once the inner loop ends, the outer loop's ++i passes
					// LineCount and exits.
					i = j;
					if(viewReels[j][reelId] == WILD_ICON_ID || toReturn == viewReels[j][reelId])
					{
						continue;
					}
					else
					{
						return -1;
					}
				}
			}

			return toReturn;

		}
    }
}
