/*
 * Owns the set of tooltips built for the current scene and drives them from event aggregator
 * messages. The listener is registered in the constructor and removed in Dispose. Add creates one
 * tooltip per TooltipType and replaces any existing one. Most events go through GenericHandle,
 * which hides every other tooltip, refreshes the target and toggles its visibility, so at most one
 * tooltip stays shown after a toggle. Dispose only unsubscribes; Clear is what disposes the
 * tooltips.
 */
namespace BrivaRix.Common.Managers
{
    using System;
    using System.Collections.Generic;

    using BrivaRix.Common.Screens.Tooltips;

    using Evtero;
    using Evtero.Scene;

    using Slots.Common;
    using Slots.Common.Events;

    public class TooltipController :
        IDisposable,
        IListener<TooltipEvents.DoubleXpTooltipEvent>,
        IListener<TooltipEvents.DoubleXpTooltipInitEvent>,
        IListener<TooltipEvents.MenuTooltipEvent>,
        IListener<TooltipEvents.DepositBoxInitialTooltipEvent>,
        IListener<TooltipEvents.DisableAllTooltipsEvent>,
        IListener<DepositBoxEvents.DepositBoxBuyFromTooltipEvent>,
        IListener<TooltipEvents.DoubleXpOnMaxBetTooltipEvent>
    {
        /// <summary>
        /// Lookups by TooltipType and by C# type both return the first match in list order.
        /// </summary>
        private readonly List<ITooltip> _toolTips;
        private readonly IEventAggregator _eventAggregator;

        public TooltipController(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _toolTips = new List<ITooltip>();

            SubscribeToEvents();
        }

        /// <summary>
        /// Calling Add twice for the same type disposes the first tooltip before the new one is
        /// built and initialized.
        /// </summary>
        public void Add(TooltipType type, SceneObject tooltipSceneObject, SceneObject touchHolder, List<SceneObject> components = null)
        {
            Remove(type);
            var tooltip = CreateTooltip(type, tooltipSceneObject, touchHolder, components);
            tooltip.Initialize();
            _toolTips.Add(tooltip);
        }

        public bool IsShown(TooltipType type)
        {
            var tooltip = FindByEnum(type);
            return tooltip != null && tooltip.IsShown;
        }

        /// <summary>
        /// The tooltip is toggled first, then its visibility is adjusted for the double XP state
        /// carried in the message.
        /// </summary>
        public void Handle(TooltipEvents.DoubleXpTooltipInitEvent message)
        {
            var doubleXpTooltip = GenericHandle<TooltipEvents.DoubleXpTooltipInitEvent, DoubleXpTooltip>(message);
            if (doubleXpTooltip != null)
            {
                doubleXpTooltip.UpdateVisibility(message.IsDoubleXpActivated);
            }
        }

        /// <summary>
        /// Refreshes the double XP data without toggling or hiding others. It updates only when
        /// forced or when the tooltip is already visible, so a hidden tooltip keeps stale data
        /// otherwise.
        /// </summary>
        public void Handle(TooltipEvents.DoubleXpTooltipEvent message)
        {
            var doubleXpTooltip = FindObjectOfType<DoubleXpTooltip>();
            if (doubleXpTooltip != null)
            {
                if ((message.ForceUpdate) || (doubleXpTooltip.IsShown))
                {
                    doubleXpTooltip.Update(
                        message.PointsToNextLevel,
                        message.Level,
                        message.LevelUpBonus,
                        message.DailyBonus,
                        message.FreeCoins,
                        message.DoubleXpTimeToEnd,
                        message.IsDoubleXpOn);
                }
            }
        }

        /// <summary>
        /// Applies the inbox state before GenericHandle calls the parameterless Update and toggles,
        /// so the toggle sees the new state.
        /// </summary>
        public void Handle(TooltipEvents.MenuTooltipEvent message)
        {
            MenuTooltip menuTooltip = FindObjectOfType<MenuTooltip>();
            if (menuTooltip != null)
            {
                menuTooltip.Update(message.IsInboxEnabled);
            }

            GenericHandle<TooltipEvents.MenuTooltipEvent, MenuTooltip>(message);
        }

        public void Handle(TooltipEvents.DepositBoxInitialTooltipEvent message)
        {
            var depositBoxInitialTooltip = FindObjectOfType<DepositBoxInitialTooltip>();
            if (depositBoxInitialTooltip != null)
            {
                // Passes the coin amount from the message with 0 as the second value, then toggles
                // the tooltip like the other handlers.
                depositBoxInitialTooltip.Update(message.Coins, 0);
            }

            GenericHandle<TooltipEvents.DepositBoxInitialTooltipEvent, DepositBoxInitialTooltip>(message);
        }

        /// <summary>
        /// Toggles the deposit box tooltip as well, so a buy made while it is open hides it.
        /// </summary>
        public void Handle(DepositBoxEvents.DepositBoxBuyFromTooltipEvent message)
        {
            GenericHandle<DepositBoxEvents.DepositBoxBuyFromTooltipEvent, DepositBoxInitialTooltip>(message);
        }

        public void Handle(TooltipEvents.DoubleXpOnMaxBetTooltipEvent message)
        {
            GenericHandle<TooltipEvents.DoubleXpOnMaxBetTooltipEvent, DoubleXpOnMaxBetIndicatorTooltip>(message);
        }

        public void Handle(TooltipEvents.DisableAllTooltipsEvent message)
        {
            DisableAll();
        }

        /// <summary>
        /// Returns null and changes nothing when no tooltip of that type was added. Others are
        /// hidden first, so after a show only the target is visible.
        /// </summary>
        private TTooltipType GenericHandle<TMessageType, TTooltipType>(TMessageType message)
            where TTooltipType : Tooltip
        {
            var tooltip = FindObjectOfType<TTooltipType>();
            if (tooltip == null)
            {
                return null;
            }

            DisableAllExcept(tooltip);
            tooltip.Update();

            // The toggle uses the state after Update, so repeated events alternate show and hide.
            if (tooltip.IsShown)
            {
                tooltip.Hide();
            }
            else
            {
                tooltip.Show();
            }

            return tooltip;
        }

        /// <summary>
        /// Any other TooltipType yields null, and only the Menu and DepositBoxInitial tooltips
        /// receive the extra components.
        /// </summary>
        private ITooltip CreateTooltip(TooltipType type, SceneObject tooltipSceneObject, SceneObject touchHolder, List<SceneObject> components = null)
        {
            switch (type)
            {
                case TooltipType.Menu:
                    return new MenuTooltip(_eventAggregator, tooltipSceneObject, touchHolder, components);

                case TooltipType.DepositBoxInitial:
                    return new DepositBoxInitialTooltip(_eventAggregator, tooltipSceneObject, touchHolder, components);

                case TooltipType.DoubleXpInfo:
                    return new DoubleXpTooltip(_eventAggregator, tooltipSceneObject, touchHolder);

                case TooltipType.DoubleXpOnMaxBet:
                    return new DoubleXpOnMaxBetIndicatorTooltip(_eventAggregator, tooltipSceneObject, touchHolder);
            }

            return null;
        }

        private ITooltip FindByEnum(TooltipType type)
        {
            return _toolTips.Find(x => x.TooltipType == type);
        }

        private void DisableAll()
        {
            foreach (var toolTip in _toolTips)
            {
                toolTip.Hide();
            }
        }

        private void DisableAllExcept(ITooltip exceptTooltip)
        {
            foreach (var toolTip in _toolTips)
            {
                if (toolTip != exceptTooltip)
                {
                    toolTip.Hide();
                }
            }
        }

        private T FindObjectOfType<T>()
            where T : Tooltip
        {
            // The is-test also matches subclasses of T, so a derived tooltip added earlier in the
            // list would be returned in place of an exact match.
            return _toolTips.Find(x => x is T) as T;
        }

        /// <summary>
        /// When no tooltip of that type exists, FindByEnum returns null and List.Remove(null)
        /// leaves the list unchanged.
        /// </summary>
        public void Remove(TooltipType type)
        {
            var tooltip = FindByEnum(type);
            tooltip.DisposeIfNotNull();
            _toolTips.Remove(tooltip);
        }

        /// <summary>
        /// Disposes every tooltip and empties the list; the event subscription stays active until
        /// Dispose.
        /// </summary>
        public void Clear()
        {
            foreach (var t in _toolTips)
            {
                t.DisposeIfNotNull();
            }

            _toolTips.Clear();
        }

        private void SubscribeToEvents()
        {
            _eventAggregator.AddListener(this);
        }

        private void UnsubscribeFromEvents()
        {
            _eventAggregator.RemoveListener(this);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
