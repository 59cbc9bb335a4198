/*
 * Keeps the jackpot overlays on game icons in line with jackpot data. On JackpotUpdated, or when
 * the jackpot feature file package arrives, it removes every overlay it added and then adds
 * overlays for the machines that GetMachineIds returns. On each ticker tick it rewrites the prize
 * text on those overlays. Dispose unhooks both controller events and the aggregator listener.
 */
using BrivaRix.Common.Screens;
using Slots.Common;
using Slots.Common.Events.RemoteAssets;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotIconsStickerController : IListener<PackageReady>, IDisposable
    {
        /// <summary>
        /// Holds the ids that currently carry an overlay. It is replaced by the list from
        /// GetMachineIds, so later removals match exactly what was added.
        /// </summary>
        private IList<int> MachinesWithJackpot = new List<int>();
        private IList<int> MachinesForRemoveJackpot = new List<int>();

        private readonly IGameIconFactory _gameIconFactory;
        private readonly JackpotController _jackpotController;
        private readonly IEventAggregator _eventAggregator;

        public JackpotIconsStickerController(JackpotController jackpotController, IGameIconFactory gameIconFactory, IEventAggregator eventAggregator)
        {
            _jackpotController = jackpotController;
            _jackpotController.JackpotUpdated += UpdateStikers;
            _gameIconFactory = gameIconFactory;
            _eventAggregator = eventAggregator;
            _jackpotController.JackpotTickerController.TickerUpdated += PoolsUpdated;

            _eventAggregator.AddListener(this);
        }

        private void PoolsUpdated()
        {
            UpdateJackpotPools();
        }

        public void UpdateStikers()
        {
            UpdateJackpotStikersVisibility();
            UpdateJackpotPools();
        }

        /// <summary>
        /// Removes overlays before checking the feature flag, so turning the feature off still
        /// clears every overlay that was added.
        /// </summary>
        private void UpdateJackpotStikersVisibility()
        {
            if (MachinesWithJackpot.Count != 0)
            {
                foreach (int id in MachinesWithJackpot)
                    _gameIconFactory.RemoveJackpotIconOverlay(id);

                MachinesWithJackpot.Clear();
            }

            if (!_jackpotController.IsFeatureEnabled())
                return;

            MachinesWithJackpot = _jackpotController.JackpotDataProvider.GetMachineIds();
            foreach (int id in MachinesWithJackpot)
            {
                _gameIconFactory.AddJackpotIconOverlay(id);
            }
        }

        /// <summary>
        /// Updates only machines already given an overlay. Prize text is the machine's summed
        /// active-pool prize, formatted with ToCommaSeparatedString.
        /// </summary>
        private void UpdateJackpotPools()
        {
            if (!_jackpotController.IsFeatureEnabled())
                return;

            foreach (int id in MachinesWithJackpot)
            {
                double totalPrize = _jackpotController.JackpotDataProvider.GetPoolPrizeForMachine(id);
                _gameIconFactory.UpdateJackpotIconOverlay(id, totalPrize.ToCommaSeparatedString());
            }
        }

        public void Dispose()
        {
            _jackpotController.JackpotUpdated -= UpdateStikers;
            _jackpotController.JackpotTickerController.TickerUpdated -= PoolsUpdated;

            _eventAggregator.RemoveListener(this);
        }

        /// <summary>
        /// Other packages are ignored. Only the file named by FEATURE_FILE_NAME triggers a full
        /// rebuild.
        /// </summary>
        public void Handle(PackageReady message)
        {
            if (message.Package.FileName == _jackpotController.FEATURE_FILE_NAME)
                UpdateStikers();
        }
    }
}
