/*
 * Cheat area for machines with several reel engines. Initialize adds one touchable child per
 * engine under icons_holder_N and wraps it, so its touches reach ProcessTouch tagged with that
 * engine's index. It also records each engine's offset from the game scene, which GetReelIndex
 * subtracts from the touch location before dividing by that engine's reel width. Dispose detaches
 * the wrappers from their child objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Plugin.Common.Slot.MultiEngine;
using Slots.Common;
using ReelsEngine;

namespace Plugin.Common.Slot
{
	internal class MultiEngineCheatArea : AbstractCheatArea
	{
		private readonly SceneObject _reelScene;
		/// <summary>
		/// Per engine, width is symbol width, used as the column width; height is the full slot
		/// height.
		/// </summary>
		private readonly List<Size> _engineReelSizes;
		/// <summary>
		/// Filled in Initialize, in engine order, with each engine's offset from the game scene.
		/// </summary>
		private readonly List<Rectangle> _engineAreas;
		private readonly List<IndexedTouchWrapper> _wrappers;
		private readonly int _enginesCount;
		private readonly ReadOnlyCollection<IReelsConfig> _configs;
		private readonly SceneObject _gameScene;

		public MultiEngineCheatArea(Game game, MultiEngineMachineEnvironment multiEnvironment, IEventAggregator eventAggregator) : base(game, eventAggregator)
		{
			_reelScene = multiEnvironment.SlotScene;
			_enginesCount = multiEnvironment.EnginesCount;
			_gameScene = multiEnvironment.GameScene;
			_wrappers = new List<IndexedTouchWrapper>(_enginesCount);
			_engineAreas = new List<Rectangle>(_enginesCount);
			_engineReelSizes = new List<Size>(_enginesCount);
			_configs = multiEnvironment.MultiReelsConfigs;
			// _minReelSizeHeight ends as the largest symbol height across engines, starting from
			// 0: heights 150 and 200 give 200.
			foreach (var reelConfig in _configs)
			{
				_engineReelSizes.Add(new Size((int)reelConfig.SymbolSize.X, (int)reelConfig.SlotSize.Y));
				int reelSize = (int)reelConfig.SymbolSize.Y;
				if (_minReelSizeHeight < reelSize)
				{
					_minReelSizeHeight = reelSize;
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// Assumes at least _enginesCount configs and holders named icons_holder_0 through
			// icons_holder_N-1.
			for (int ii = 0; ii < _enginesCount; ii++)
			{
				var size = new Size((int)_configs[ii].SlotSize.X, (int)_configs[ii].SlotSize.Y);
				var iconHolder = _reelScene.FindById<SceneObject>("icons_holder_" + ii);
				var obj = new SceneObject(Game)
				{
					IsTouchable = true,
					TouchableArea = new Rectangle(Vector2D.Zero, size)
				};
				iconHolder.AddChild(obj);
				var wrapper = new IndexedTouchWrapper(ii, obj);
				_wrappers.Add(wrapper);
				wrapper.Touch += WrapperOnTouch;
				// Models are refreshed before the position is read, so parent positions are
				// current.
				obj.UpdateModelsForAllParents();
				var worldPos = GetWorldPosition(obj);
				_engineAreas.Add(new Rectangle(worldPos, size));
			}
		}

		/// <summary>
		/// Sums the Model.Position of ancestors up to, but not including, _gameScene. Scale and
		/// rotation are ignored, and if _gameScene is not an ancestor the walk goes to the root.
		/// </summary>
		private Vector2D GetWorldPosition(SceneObject sceneObject)
		{
			var worldPosition = Vector2D.Zero;
			var parent = sceneObject.SceneParent;
			while (parent != null && !parent.Equals(_gameScene))
			{
				worldPosition += parent.Model.Position;
				parent = parent.SceneParent;
			}
			return worldPosition;
		}

		private void WrapperOnTouch(int engine, AbstractTouchEvent e)
		{
			ProcessTouch(engine, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches each wrapper from its child's TouchEvent so the children stop calling
				// into this object.
				foreach (var wrapper in _wrappers)
				{
					wrapper.Unsubscribe();
				}
			}
			base.Dispose(disposing);
		}

		protected override int GetReelIndex(int index, Touch touch)
		{
			// Touch x 700 with engine offset 500 and reel width 100 gives reel 2.
			return (int)(new Vector2D(touch.Location) - _engineAreas[index].Position).X / _engineReelSizes[index].Width;
		}

		/// <summary>
		/// Adds the engine index to a child's touches, since SceneObject.TouchEvent handlers
		/// receive only the object and the event.
		/// </summary>
		class IndexedTouchWrapper
		{
			private readonly int _index;
			private readonly SceneObject _object;
			public event Action<int, AbstractTouchEvent> Touch = (a, b) => { };

			public IndexedTouchWrapper(int index, SceneObject obj)
			{
				_index = index;
				_object = obj;
				_object.TouchEvent += ObjectOnTouchEvent;
			}

			private void ObjectOnTouchEvent(SceneObject sceneObject, AbstractTouchEvent abstractTouchEvent)
			{
				Touch(_index, abstractTouchEvent);
			}

			public void Unsubscribe()
			{
				_object.TouchEvent -= ObjectOnTouchEvent;
			}
		}
	}
}
