/*
 * Shows the progressive bonus game, optionally preceded by an intro animation in the popup
 * placeholder. PrepareToShow builds the intro, and Start plays it or calls Show directly. When the
 * intro's "Anim" state exits, the internal-animation block is lifted and Show runs. Show creates
 * the game scene and removes the intro once the game ends.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Slot.Events;
using System.IO;
using Slots.Common;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot.Slot68
{
	public class Slot68ProgressiveGameComponent : ProgressiveGameComponent
	{
		private SceneObject	_christmasAnim;
		private bool _introReady;

		public Slot68ProgressiveGameComponent(SceneBuilder sceneBuilder, IContentManager contentManager, SceneObject gameScene, LoadContext.ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator) :
			base(sceneBuilder, contentManager, gameScene, miniGameRequestAsync, prizesQuantity, eventAggregator)
		{
		}

		public override void PrepareToShow()
		{
			// The intro is used only when its "Anim" state exists; otherwise Start calls Show
			// directly.
			_introReady = false;
			var resource = _contentManager.Load<SceneResource>("slot/progressAnim.object");
			if (resource != null)
				_christmasAnim = _sceneBuilder.BuildSceneObject<SceneObject>("root", resource);

			var popup	    = _gameScene.FindById<SceneObject>("pb_popup_placeholder");

			// в попап добавляем анимацию
			if (popup != null && _christmasAnim != null)
			{
				popup.AddChild(_christmasAnim);
				
				// обработчик
				var state = _christmasAnim.StateMachine.FindStateById<State>("Anim");
				if (state != null)
				{
					_introReady = true;
					state.Exited +=
						delegate
					{
						// разблок
						_eventAggregator.SendMessageAsync<SlotEvents.InternalAnimation>(new SlotEvents.InternalAnimation() { Started = false });

						Show();
					};
				}
			}

			// Set even without an intro; Show clears it again.
			IsPrepared = true;
		}

		public override void Start(double coins)
		{
			_coins = coins;
			if (_christmasAnim != null && _introReady)
				_christmasAnim.PostStateMachineEvent("Anim");
			else Show();
		}

		protected override void Show()
		{
			_win = 0;
			_progressiveGame = new Slot68ProgressiveGame(_prizesQuantity);
			_progressiveGame.Create(_sceneBuilder, _contentManager, "progressive_bonus/sceneProgressiveBonus.object", _coins);
			_progressiveGame.OnEnded += OnEnded;
			_progressiveGame.OnSelection += OnSelection;
			
			// Completed from OnEnded, so whoever handles ShowNormalEvent can wait for the game to
			// end.
			var awaiter = new TaskCompletionSource<bool>();
			_eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
			_eventAggregator.SendMessageAsync<SlotEvents.ShowNormalEvent>(new SlotEvents.ShowNormalEvent(_progressiveGame.Scene, awaiter, 0.35f));
			_progressiveGame.OnEnded += () => awaiter.SetResult(true);

			_progressiveGame.Start();
			
			IsPrepared = false;
		}

		protected override void OnEnded()
		{
			_progressiveGame.OnEnded -= OnEnded;
			// The intro is removed from its parent only once the game is over.
			if (_christmasAnim != null)
			{
				var parent = _christmasAnim.Parent as SceneObject;
				if (parent != null)
				{
					parent.RemoveChild(_christmasAnim);
					_christmasAnim = null;
				}
			}
			
			base.OnEnded();
		}
		
		public override void Dispose()
		{
			if (_christmasAnim != null)
			{
				var parent = _christmasAnim.Parent as SceneObject;
				if (parent != null)
				{
					parent.RemoveChild(_christmasAnim);
					_christmasAnim = null;
				}
			}

			base.Dispose();
		}
	}
}
