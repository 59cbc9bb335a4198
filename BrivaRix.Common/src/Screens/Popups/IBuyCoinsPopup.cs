/*
 * A bool-result popup that also raises BuyCoinsClicked with a CoinsCurrencyInfo.
 */
using BrivaRix.Common.Screens;
using System;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Screens.Popups
{
    public interface IBuyCoinsPopup : IPopup<bool>
    {
        event Action<CoinsCurrencyInfo> BuyCoinsClicked;
    }
}
