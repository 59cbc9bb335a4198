/*
 * View contract updated with elapsed time, nullable sale and previous prices, and the status.
 */
using System;
using BrivaRix.Common.Managers.SbrSale;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public interface ISbrView
    {
        void Update(TimeSpan timePassed);
        void UpdatePrices(int? salePrice, int? prevPrice);
        void UpdateStatus(SbrStatus sbrStatus);
    }
}
