using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot;
using Slots.Common;
using Slots.Common.Lobby.Model.Games;
using SlotsCommonTests.Services;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// Every reels machine of SlotGameFactory built with its components over the rig's assets.
    /// </summary>
    public class MachineComponentsTests
    {
        [Fact]
        public void EveryMachineBuildsItsComponents()
        {
            var factory = new SlotGameFactory(PluginRig.CreateGame(), null, null,
                new GameSession(new TestDeviceInfo()), null, new TestDeviceInfo(), new RecordingAggregator());
            // Only ids 1 to 200 are probed; a machine outside that range is never built here.
            var machines = Enumerable.Range(1, 200).Where(id => factory.ContainsSlotGame(new GameSubType { gameSubTypeId = id })).ToList();
            var failed = new List<string>();
            foreach (var id in machines)
            {
                try
                {
                    // Failures are collected rather than thrown, so one run lists every machine
                    // that fails.
                    factory.CreateSlotGame(new GameSubType { gameTypeId = 1, gameSubTypeId = id }, null, null);
                }
                catch (Exception e)
                {
                    failed.Add(id + ": " + e);
                }
            }

            // The count must change whenever a machine is added to or removed from the factory.
            Assert.Equal(63, machines.Count);
            Assert.Empty(failed);
        }
    }
}
