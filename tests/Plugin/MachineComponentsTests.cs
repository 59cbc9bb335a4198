/*
 * Builds every reels machine the slot game factory knows among ids 1 to 200, collecting each
 * failure with its id and exception so that one broken machine does not hide the others, and pins
 * how many machines there are. It also checks that an auto-spin button view, listening on an event
 * aggregator, posts "autospin_enabled_spin" to its button's state machine once auto spin ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Footer.SpinButtons;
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
            // The factory is asked with only the subtype id set; building below also sets the game
            // type to 1.
            var machines = Enumerable.Range(1, 200).Where(id => factory.ContainsSlotGame(new GameSubType { gameSubTypeId = id })).ToList();
            var failed = new List<string>();
            foreach (var id in machines)
            {
                try
                {
                    factory.CreateSlotGame(new GameSubType { gameTypeId = 1, gameSubTypeId = id }, null, null);
                }
                catch (Exception e)
                {
                    failed.Add(id + ": " + e);
                }
            }

            // Exactly 63 of the ids from 1 to 200 are known machines.
            Assert.Equal(63, machines.Count);
            Assert.Empty(failed);
        }

        [Fact]
        public void AutoSpinButtonTurnsBackToSpinWhenAutoSpinEnds()
        {
            var game = PluginRig.CreateGame();
            var button = new Button(game, null) { StateMachine = new StateMachine(game) };
            button.AddChild(new TextSceneObject(game, null) { Id = "SpinsCountText" });
            var posted = new List<string>();
            // Records the text of each event posted to the button's state machine.
            button.StateMachine.EventPosted += e => posted.Add(((ParamEvent<FastString>)e).Param.ToString());
            var aggregator = new EventAggregator(null);
            var view = new AutoSpinButtonView(button, aggregator);

            aggregator.SendMessage(new AutoSpinEvents.Start(5));
            // Auto spin starts with 5 spins and ends with 0 left.
            aggregator.SendMessage(new AutoSpinEvents.End(0));

            Assert.Equal("autospin_enabled_spin", posted.Last());
            // Keeps the view alive until the checks are done, since the test does not use it after
            // building it.
            GC.KeepAlive(view);
        }
    }
}
