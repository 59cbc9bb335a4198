/*
 * Base for slot listeners that show popups. It keeps the screen factory, view context,
 * cancellation token and event aggregator that subclasses use, plus a lazily created popup config.
 * It also provides the resource cleanup run after a popup closes and when the slot unloads.
 */
using Evtero;
using BrivaRix.Common.Screens;
using System.Threading;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class PopupSlotListener : AbstractSlotListener
    {
        private readonly IComponentManager _componentManager;
        protected ScreenFactory _screenFactory;
        protected CancellationToken _cancellationToken;
        protected IViewContext _screen;
        protected readonly IEventAggregator _eventAggregator;

	    private PopupSlotConfig _config;


        public PopupSlotListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, CancellationToken cancellationToken, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _componentManager = componentManager;
            _screenFactory = screenFactory;
            _screen = screen;
            _cancellationToken = cancellationToken;
        }

	    public PopupSlotConfig PopupConfig
	    {
			get
			{
				// Created on first read so the getter never returns null; assigning null throws
				// NotSupportedException instead.
				if (_config == null)
					_config = new PopupSlotConfig();

				return _config;
			}

			set
			{
				if(value == null)
					throw new System.NotSupportedException();

				_config = value;
			}
	    }

	    /// <summary>
	    /// Marshals the action onto the game context; with withGCCollect false, the marshalled
	    /// action does nothing.
	    /// </summary>
	    protected void RemovePopup(bool withGCCollect = true)
        {
            ContextMarshaller.Marshal(Static.Game, () =>
                {
                    if (withGCCollect) SlotStage.ClearResources();
                });
        }

        /// <summary>
        /// Passes false, so unloading does not clear slot resources here.
        /// </summary>
        public override void SlotWillBeUnload()
        {
            RemovePopup(false);
        }

    }
}
