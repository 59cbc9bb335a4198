/*
 * Builds and drives the test ReelEngine, and supplies no-op models and fixed configs for the reel
 * tests. The constructor fills a DefaultIconEnumerator with initial and spun icon grids, sizes a
 * DefaultReelsConfig from the reel and row counts, and hands both to a ReelEngine that draws into
 * the public Icons list. Frame advances a frame counter, pulses the ManualFramePulse and updates
 * the engine with a game time built from that same counter, so the pulse and the engine stay on
 * one frame. RunUntil repeats Frame up to a cap, and the remaining classes answer the engine and
 * game with nulls, zeros, empty lists or fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngineTests
{
    /// <summary>
    /// A 5 reels x 3 rows engine (or one of another shape) of 100-pixel icons at 60 frames a second,
    /// driven frame by frame.
    /// </summary>
    internal class ReelRig
    {
        public const int Reels = 5;
        public const int Rows = 3;

        /// <summary>
        /// Public so other code can share this rig's frame clock; ReelsGameRoutesTests hands it to
        /// BaseGameLogic.
        /// </summary>
        public readonly ManualFramePulse Pulse = new ManualFramePulse();
        /// <summary>
        /// Collects what the engine puts up for drawing; tests read DrawableIcons to check icon ids
        /// and positions.
        /// </summary>
        public readonly IconsList Icons = new IconsList();
        public readonly DefaultIconEnumerator Enumerator;
        public readonly ReelEngine Engine;
        /// <summary>
        /// Counts the frames driven so far; it stays 0 until the first Frame call pre-increments it
        /// to 1.
        /// </summary>
        private uint _frame;

        public ReelRig() : this(Reels, Rows)
        {
        }

        public ReelRig(int reels, int rows)
        {
            // Initial icons 1..15 by rows, spun icons 20..34 (for 5 x 3).
            Enumerator = new DefaultIconEnumerator(reels, rows);
            // Both grids are row-major, with one inner list per row across the reels. This is the
            // shape the server's viewReels take in ReelsGameRoutesTests, not the per-reel lists
            // that Stop takes in ReelEngineTests.
            Enumerator.SetInitialReels(ByRows(1, reels, rows));
            Enumerator.SetSpinedReels(ByRows(20, reels, rows));
            // The reel area starts at the origin and spans reels * 100 by rows * 100 pixels with
            // 100-by-100 icons, for example 500 x 300 for 5 x 3.
            var config = new DefaultReelsConfig(Vector2D.Zero, new Vector2D(reels * 100, rows * 100), new Vector2D(100, 100), reels, rows);
            // The engine receives null as its first argument, a separate IconsList rather than
            // Icons, and NoIcons, which reports zero icons and returns null for every icon.
            Engine = new ReelEngine(null, Icons, new IconsList(), new NoIcons(), config, Enumerator);
        }

        /// <summary>
        /// Builds a row-major grid of consecutive ids: row r runs from first + r * reels through
        /// first + r * reels + reels - 1. For example, ByRows(40) gives {40..44}, {45..49},
        /// {50..54}.
        /// </summary>
        public static List<List<int>> ByRows(int first, int reels = Reels, int rows = Rows)
        {
            var lines = new List<List<int>>();
            for (int row = 0; row < rows; row++)
            {
                lines.Add(Enumerable.Range(first + row * reels, reels).ToList());
            }
            return lines;
        }

        /// <summary>
        /// Runs frames until the condition holds; false when it never does within a minute.
        /// </summary>
        public bool RunUntil(Func<bool> condition)
        {
            // At 60 frames a second, 3600 frames are one minute of game time. The condition is
            // checked before each frame, so a condition that already holds runs no frames.
            for (int i = 0; i < 3600 && !condition(); i++)
            {
                Frame();
            }
            // Checked once more so that a condition turning true on the last allowed frame still
            // counts.
            return condition();
        }

        public void Frame()
        {
            // A fixed step of 1000/60 milliseconds is used for every frame; it goes to the pulse
            // as a float of milliseconds and to the engine as a TimeSpan.
            var elapsed = TimeSpan.FromMilliseconds(1000.0 / 60);
            Pulse.Pulsate(++_frame, (float)elapsed.TotalMilliseconds);
            // Total game time is the step's ticks times the frame number, so frame n reports
            // exactly n steps rather than a running sum.
            Engine.Update(new GameTime(TimeSpan.FromTicks(elapsed.Ticks * _frame), elapsed));
        }
    }

    /// <summary>
    /// Records the icons the engine hands over for drawing; IconDrawOrderComparer is a settable
    /// property with no default.
    /// </summary>
    internal class IconsList : IReelsIconsObject
    {
        public List<IconsInfo> DrawableIcons { get; } = new List<IconsInfo>();
        public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
    }

    internal class NoIcons : IIconModel
    {
        public int IconCount(int reelIndex) => 0;
        public SceneObject Icon(int iconIndex, bool animated = true, int reelIndex = 0) => null;
        public BaseSoundSceneObject GetIconSound(int iconIndex) => null;
    }

    internal class NoSounds : IReelSoundModel
    {
        public BaseSoundSceneObject GetStopReelSound() => null;
        public BaseSoundSceneObject GetStartSpinSound() => null;
        public BaseSoundSceneObject GetWinSound() => null;
        public BaseSoundSceneObject GetAnticipatorSound(int reel, int anticipator) => null;
        public BaseSoundSceneObject GetReelAccelerationSound() => null;
    }

    /// <summary>
    /// DrawableLines changes only when the returned FuncAction runs, not when AddLinesToDraw or
    /// ClearLines is called.
    /// </summary>
    internal class LinesList : IReelsLinesObject
    {
        public List<ColoringLine> DrawableLines { get; } = new List<ColoringLine>();
        public AbstractIntervalAction AddLinesToDraw(IEnumerable<ColoringLine> lines) => new FuncAction(() => DrawableLines.AddRange(lines));
        public AbstractIntervalAction ClearLines() => new FuncAction(() => DrawableLines.Clear());
    }

    /// <summary>
    /// Fixed spin timings and speed for TestGameConfig, with anticipation off; every array-valued
    /// setting is null.
    /// </summary>
    internal class TestSpinConfig : ISpinConfig
    {
        public int[][] SpinedReels => null;
        public int SpinSpeed => 1800;
        public bool UseAnticipation => false;
        public int[] Directions => null;
        public int AccelerationDuration => 200;
        public int SpinStartDelay => 50;
        public int SpinStopDelay => 50;
        public int NoWinDelay => 100;
        public float BlinkDuration => 500;
        public int BlinkIterations => 1;
        public int[] SymbolReels => null;
    }

    /// <summary>
    /// Acts as its own static config and uses one TestSpinConfig for regular, free and gift spins;
    /// AnticipationConfig is null.
    /// </summary>
    internal class TestGameConfig : IGameConfig, IStaticConfig
    {
        public IStaticConfig StaticConfig => this;
        public IAnticipationConfig AnticipationConfig => null;
        public ISpinConfig RegularSpinConfig { get; } = new TestSpinConfig();
        public ISpinConfig FreeSpinConfig => RegularSpinConfig;
        public ISpinConfig GiftSpinConfig => RegularSpinConfig;
        public int[][] SpinedReels => null;
    }
}
