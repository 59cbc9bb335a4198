/*
 * Drives a ReelEngine through one full spin on a ReelRig. Every reel is started and frames run
 * until SlotsAccelerated is raised, then 45 more frames pass. Each reel is then stopped on a
 * chosen column of icons, and frames run until SlotsStoped. The test checks that ReelStoped fired
 * exactly once for each of the five reels, and that every cell both reports and draws the
 * requested icon at its grid position.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Xunit;

namespace ReelsEngineTests
{
    public class ReelEngineTests
    {
        [Fact]
        public void ReelsStoppedOnViewReelsShowThoseIconsInPlace()
        {
            var rig = new ReelRig();
            var accelerated = false;
            var stopped = new List<int>();
            var slotsStopped = false;
            rig.Engine.SlotsAccelerated += () => accelerated = true;
            rig.Engine.ReelStoped += reel => stopped.Add(reel);
            rig.Engine.SlotsStoped += () => slotsStopped = true;

            for (int reel = 0; reel < ReelRig.Reels; reel++)
            {
                rig.Engine.Start(reel, new Vector2D(0, 1800), 200);
            }
            Assert.True(rig.RunUntil(() => accelerated));
            // Spins on for a while, so the icons run through the spun reels.
            for (int i = 0; i < 45; i++)
            {
                rig.Frame();
            }

            // Per reel, top line first.
            var viewReels = new List<List<int>>
            {
                new List<int> { 7, 8, 9 },
                new List<int> { 4, 5, 5 },
                new List<int> { 1, 2, 3 },
                new List<int> { 10, 11, 12 },
                new List<int> { 13, 14, 15 }
            };
            for (int reel = 0; reel < ReelRig.Reels; reel++)
            {
                rig.Engine.Stop(reel, viewReels[reel]);
            }
            Assert.True(rig.RunUntil(() => slotsStopped));
            // One more frame runs after SlotsStoped, so the drawn icons checked below come from a
            // frame after the stop event.
            rig.Frame();

            // Sorting lets reels report their stop in any order, while the exact sequence still
            // rejects a missing or repeated reel.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, stopped.OrderBy(r => r));
            for (int reel = 0; reel < ReelRig.Reels; reel++)
            {
                for (int line = 0; line < ReelRig.Rows; line++)
                {
                    Assert.Equal(viewReels[reel][line], rig.Engine.GetStopedIconIndex(reel, line));
                    // The drawn icon sits in its cell, at rest on whole pixels.
                    Assert.Contains(rig.Icons.DrawableIcons, info => info.Id == viewReels[reel][line]
                        && info.Position.Equals(new Vector2D(reel * 100, line * 100)));
                }
            }
        }
    }
}
