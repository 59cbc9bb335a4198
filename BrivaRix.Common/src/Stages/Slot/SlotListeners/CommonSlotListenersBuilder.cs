/*
 * Assembles the listeners for one slot from a shared set of dependencies. Each build method
 * creates one or more listeners from the stored factory, token, screen, slot and aggregator, and
 * appends them to a single list. Callers choose which methods to call, subclasses may override
 * most of them, and BuildCustomListerners is an empty hook. GetListeners hands out that list
 * itself, not a copy. Each popup config is created on first read, and that one instance is given
 * to every listener built with it.
 */
using Evtero;
using BrivaRix.Common.Screens;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using System.Threading;
using System;
using System.Collections.Generic;
using static Plugin.Common.Slot.Events.TopPanelEvents;
using BrivaRix.Common.Stages.Panels;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens.Popups;
using static BrivaRix.Common.Static;
using Slots.Common;
using Evtero.Scene;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	public class CommonSlotListenersBuilder : IDisposable
	{
		protected ScreenFactory _screenFactory;
		protected CancellationToken _cancellationToken;
		protected IViewContext _screen;
		protected IComponentManager _componentManager;
		protected GraphicsSlotGame<BaseReelsGame> _currentSlot;
		private ApplicationEventsAggregator _applicationEventsAggregator;

		private TopPanelControllerBase _topPanelController;

		protected int _gameSubTypeId;
		protected string _name;
		/// <summary>
		/// A callback handed on to the popup listeners that accept one.
		/// </summary>
		protected Action RaiseToTop;
		protected readonly IEventAggregator _eventAggregator;

		private PopupSlotConfig _endOfFreeSpinConfig;
		private PopupSlotConfig _startOfFreeSpinConfig;
		private PopupSlotConfig _paytableConfig;
		private PopupSlotConfig _startSlotConfig;

		/// <summary>
		/// Collects every listener that is built; Dispose sets it to null, so every build method
		/// must run before Dispose.
		/// </summary>
		protected List<AbstractSlotListener> _listeners = new List<AbstractSlotListener>();

        public CommonSlotListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator, TopPanelControllerBase topPanelController, IScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, IComponentManager componentManager,
			GraphicsSlotGame<BaseReelsGame> currentSlot, int gameSubTypeId, string name, Action raiseToTop, IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			// The as cast yields null when the given factory is not a ScreenFactory, and listeners
			// are then built with a null factory.
			_screenFactory = screenFactory as ScreenFactory;
			_cancellationToken = cancellationToken;
			_screen = screen;
			_componentManager = componentManager;
			_currentSlot = currentSlot;
			_gameSubTypeId = gameSubTypeId;
			_name = name;
            _applicationEventsAggregator = applicationEventsAggregator;
			_topPanelController = topPanelController;
			RaiseToTop = raiseToTop;
		}

		public PopupSlotConfig StartSlotConfig
		{
			// The slot-start popup defaults to vertical centring, centring over the slot and a 0.6
			// fade. Setting a new value affects only listeners built afterwards.
			get { return _startSlotConfig ?? (_startSlotConfig = new PopupSlotConfig(){ NeedCenterVertical = true, NeedCenterOverSlot = true, Fade = 0.6f}); }
			set { _startSlotConfig = value; }
		}
		public PopupSlotConfig EndOfFreeSpinConfig
		{
			// The ?? assignment creates the config once and then returns the same instance, so
			// every end-of-free-spin listener shares it and changing it changes all of them.
			get { return _endOfFreeSpinConfig ?? (_endOfFreeSpinConfig = new PopupSlotConfig()); }
			set { _endOfFreeSpinConfig = value; }
		}

		public PopupSlotConfig StartOfFreeSpinConfig
		{
			// Follows the same create-once, shared pattern as EndOfFreeSpinConfig.
			get { return _startOfFreeSpinConfig ?? (_startOfFreeSpinConfig = new PopupSlotConfig()); }
			set { _startOfFreeSpinConfig = value; }
		}

		public PopupSlotConfig PaytableConfig
		{
			get { return _paytableConfig ?? (_paytableConfig = new PopupSlotConfig()); }
			set { _paytableConfig = value; }
		}

		public virtual void BuildStartFreeSpinListerner()
		{
			_listeners.Add(new StartOfFreeSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
				{
					PopupConfig = StartOfFreeSpinConfig
				});
		}

		/// <summary>
		/// Unlike the config-based builders, this edits the listener's own PopupConfig, not a
		/// config the builder holds.
		/// </summary>
		public virtual void BuildStartReSpinListener()
		{
			var listener = new StartOfReSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator, true);
			listener.PopupConfig.NeedCenterOverSlot = true;
			listener.PopupConfig.NeedCenterVertical = true;
			_listeners.Add(listener);
		}

		public virtual void BuildOutOfCoinsListener()
		{
			_listeners.Add(new OutOfCoinsSlotListener(_applicationEventsAggregator, _topPanelController, _componentManager, _screenFactory, _screen, _currentSlot, _cancellationToken, _eventAggregator));
		}

		public virtual void PaytableListerner()
		{
			_listeners.Add(new PaytableListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
			 	{
					PopupConfig = PaytableConfig
				});
		}

		/// <summary>
		/// This method is not virtual, unlike most builders here, so subclasses cannot replace the
		/// start-slot listener.
		/// </summary>
		public void StartSlotListerner()
		{
			_listeners.Add(new StartSlotPopupListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
				{
					PopupConfig = StartSlotConfig
				});
		}

		public virtual void FiveOfAKindndListerner()
		{
			_listeners.Add(new FiveOfAKindListener(_screenFactory, _cancellationToken, _screen, _componentManager, _eventAggregator));
		}

		/// <summary>
		/// Also passes the game subtype id and name, as EndProgreesBonusListerner does.
		/// </summary>
		public virtual void EndOfScatterListerner()
		{
			_listeners.Add(new EndOfScatterListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _gameSubTypeId, _name, _eventAggregator));
		}

		public void EndProgreesBonusListerner()
		{
			_listeners.Add(new EndProgressBonusListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _gameSubTypeId, _name, _eventAggregator));
		}



		public virtual void EndOfFreeSpinListerner()
		{
			_listeners.Add(new EndOfFreeSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
				{
					PopupConfig = EndOfFreeSpinConfig
				});
		}

		public virtual void BuildEndReSpinListener()
		{
			// Sets the centring on the listener's own config, as BuildStartReSpinListener does.
			var listener = new LastReSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator);
			listener.PopupConfig.NeedCenterOverSlot = true;
			listener.PopupConfig.NeedCenterVertical = true;
			_listeners.Add(listener);
		}

		/// <summary>
		/// Returns the live list, so listeners added after this call still appear in it; after
		/// Dispose the base version returns null.
		/// </summary>
		public virtual IEnumerable<AbstractSlotListener> GetListeners()
		{
			return _listeners;
		}

		/// <summary>
		/// The base version adds five listeners in this order: the generic popup listener, mega win
		/// and big win through BuildMegaBigWinPopupListeners, the gift free-spin listener, then the
		/// gift spin listener through BuildGiftSpinListener. Overriding either hook changes only
		/// that part.
		/// </summary>
		public virtual void BuildPopupListeners()
		{
			_listeners.Add(new GenericPopupListener(_screenFactory, _cancellationToken, _screen, _componentManager, _eventAggregator));
			BuildMegaBigWinPopupListeners();
			_listeners.Add(new GiftFreeSpinListener(_screenFactory, _screen, _currentSlot, _componentManager, _cancellationToken, _eventAggregator));
			BuildGiftSpinListener();
		}

		protected virtual void BuildMegaBigWinPopupListeners()
		{
			_listeners.Add(new MegaWinListener(_componentManager, _screenFactory, _screen, _cancellationToken, _eventAggregator));
			_listeners.Add(new BigWinListener(_componentManager, _screenFactory, _screen, _cancellationToken, _eventAggregator));
		}

		protected virtual void BuildGiftSpinListener()
		{
			// Only horizontal centring over the slot is set here, not vertical centring.
			var listener = new GiftSpinListener(_screenFactory, _screen, _currentSlot, _componentManager, _cancellationToken, _eventAggregator);
			listener.PopupConfig.NeedCenterOverSlot = true;
			_listeners.Add(listener);
		}

		public virtual void BuildCustomListerners()
		{
		}

		/// <summary>
		/// Only drops references: the listeners are not disposed here, and any build method called
		/// afterwards throws on the null list.
		/// </summary>
		public void Dispose()
		{
			_listeners = null;
			_currentSlot = null;
			_topPanelController = null;
		}
	}
}
