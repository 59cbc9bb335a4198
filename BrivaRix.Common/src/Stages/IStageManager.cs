/*
 * Exposes the current stage and the stage factory, reloads the game, and moves from the lobby to a
 * slot stage with direct parameters. It also updates once per frame.
 */
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Stages.BuyCoins;
using BrivaRix.Common.Stages.BuyMachine;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Lobby.DailyBonus;
using BrivaRix.Common.Stages.Lobby.Gift;
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Stages.Slot;
using Evtero;
using Evtero.Scene;

using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Payments;
using Slots.Common.Plugin;

using System.Net.Http;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages
{
    public interface IStageManager
    {
        /// <summary>
        /// Read-only, so stages change only through this manager's own calls.
        /// </summary>
        IStage CurrentStage { get;}

        IStageFactory Factory { get; }

        /// <summary>
        /// Async, so callers can await the full reload before acting.
        /// </summary>
        Task ReloadGame();

        /// <summary>
        /// Provided option to redirect from Lobby stage to Slot with direct parameters.
        /// </summary>
        Task SlotStage(BrivaRix.Common.Stages.Slot.SlotStageParams parameters);
        /// <summary>
        /// Takes the frame GameTime; it is the only per-frame member here.
        /// </summary>
        void Update(GameTime time);
    }
}
