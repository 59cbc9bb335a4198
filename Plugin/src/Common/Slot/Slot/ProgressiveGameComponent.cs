/*
 * Base for the progressive bonus pick game that ProgressiveComponent starts when its bar fills.
 * Show builds the game scene, announces a popup and sends it to be displayed, with a completion
 * source that is set when the game ends. The first pick sends one server request, shows its result
 * and stores the prize. On end the owner's OnGameEnded callback runs first, then the popup-closed
 * and win messages are sent with the stored prize. PrepareToShow and Start do nothing here.
 */
using System;
using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Events;
using Slots.Common;

namespace Plugin.Common.Slot.Slot
{
	public abstract class ProgressiveGameComponent : IDisposable
	{
		protected SceneBuilder _sceneBuilder;

		protected IContentManager _contentManager;

		protected SceneObject _gameScene;
		protected ProgressiveGame _progressiveGame;

		protected LoadContext.ScatterGameRequestAsync MiniGameRequestAsync;

		/// <summary>
		/// Set by the owning component; OnEnded invokes it before the closing messages go out.
		/// </summary>
		public Action OnGameEnded;

		public bool IsPrepared { get; protected set; }

		protected double _coins;

		protected long _win;

		protected readonly int _prizesQuantity;

		protected readonly IEventAggregator _eventAggregator;

		public ProgressiveGameComponent(SceneBuilder sceneBuilder, IContentManager contentManager, SceneObject gameScene, LoadContext.ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator)
		{
			_prizesQuantity = prizesQuantity;
			_sceneBuilder = sceneBuilder;
			_contentManager = contentManager;
			_gameScene = gameScene;
			MiniGameRequestAsync = miniGameRequestAsync;
			_eventAggregator = eventAggregator;
		}

		public virtual void PrepareToShow()
		{
		}

		protected virtual void Show()
		{
			// Clears the previous prize so a game that ends with no server response reports a win
			// of 0.
			_win = 0;
			_progressiveGame = new ProgressiveGame(_prizesQuantity);
			_progressiveGame.Create(_sceneBuilder, _contentManager, "progressive_bonus/sceneProgressiveBonus.object", _coins);
			_progressiveGame.OnEnded += OnEnded;
			_progressiveGame.OnSelection += OnSelection;
			var tcs = new TaskCompletionSource<bool>();
			_eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
			_eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(_progressiveGame.Scene, tcs, 0.35f, true));
			// Subscribed after OnEnded, so for a multicast delegate the closing messages are sent
			// before the display task completes.
			_progressiveGame.OnEnded += () => tcs.SetResult(true);

			_progressiveGame.Start();

			// Lets ProgressiveComponent prepare the next game once the bar nears full again.
			IsPrepared = false;
		}

		public virtual void Start(double coins)
		{
		}

		protected async void OnSelection(int selection)
		{
			// Unsubscribing first makes only the first pick reach the server.
			_progressiveGame.OnSelection -= OnSelection;

			var serverResponse = await MiniGameRequestAsync(selection);

			// With no response nothing is shown and the win stays at zero.
			if (serverResponse == null)
			{
				return;
			}
			_progressiveGame.ShowResults(serverResponse, selection);
			// The prize is truncated to a whole number of coins.
			_win = (long)serverResponse.ProgressivePrize;
		}

		protected virtual void OnEnded()
		{
			if (OnGameEnded != null)
			{
				OnGameEnded();
			}

			_eventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
			_eventAggregator.SendMessageAsync(new SlotEvents.Win(_win));
		}

		public virtual void Dispose()
		{
			if (_progressiveGame != null)
			{
				_progressiveGame.Dispose();
				_progressiveGame = null;
			}

			// Drops the owner's callback so it cannot run after disposal.
			OnGameEnded = null;

			_sceneBuilder = null;
			_contentManager = null;
			_gameScene = null;

			MiniGameRequestAsync = null;
		}
	}
}
