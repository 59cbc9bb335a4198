/*
 * Specialises the progressive feature. It swaps in the Slot54 game component on load and starts a
 * run once an extra-win awaiter completes. It places flying objects at the centre of the special
 * icon's cell. After a bonus finishes, it re-enables itself and rebuilds the progress state from
 * the latest spin result.
 */
using Evtero;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot54
{
	public class Slot54ProgressiveComponent : ProgressiveComponent, IListener<BonusFinished>
	{
		public Slot54ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjScneName, int specialIconId, int prizesQuantity)
			:base(nameConvention, flyingObjScneName, specialIconId, prizesQuantity)
		{
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			// This replaces whatever game component the base Load created. OnGameEnded is
			// subscribed on the replacement.
			_progressiveGameComponent = new Slot54ProgressiveGameComponent(_sceneBuilder, context.ContentManager, _gameScene, context.DoScatterRequestAsync, _prizesQuantity, context.EventAggregator);
			_progressiveGameComponent.OnGameEnded += OnGameEnded;
			_gameScene.ExtraWinGained += OnExtraWinGained;
		}

		/// <summary>
		/// The method is async void because it is an event handler. Run only happens after the
		/// awaiter supplied by the extra-win event completes.
		/// </summary>
		private async void OnExtraWinGained(Awaiter awaiter, ExtraWinType extraWin, LevelChangedEventArgs args)
		{
			await awaiter;
			Run();
		}

		protected override void SpecialIconFound(int i, int j)
		{
			if (_sceneBuilder != null && _flyingItemRes != null)
			{
				SceneObject obj = _sceneBuilder.BuildSceneObject<SceneObject>("root", _flyingItemRes);
				if (obj != null)
				{
					_gameScene.AddChild(obj);
					// Column j sets X and row i sets Y, and the 0.5 offset centres the object in
					// the cell. For j = 2, X is 2.5 symbol widths from the renderer's world
					// position, converted into game-scene coordinates.
					obj.Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition + new Vector2D(_reelConfig.SymbolSize.X * (0.5f + j), _reelConfig.SymbolSize.Y * (0.5f + i)));
					// The object starts hidden and is kept in _flyingObjects so the base flow can
					// animate it later.
					obj.Visible = false;
					_flyingObjects.Add(obj);
				}
			}
		}

		public void Handle(BonusFinished message)
		{
			_isEnabled = true;
			_progressHolder.Initialize();
			// Falls back to the last spin result from the game response when no current SpinResult
			// exists.
			var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
			ParseProgressState(spinResult);
		}

	}
}
