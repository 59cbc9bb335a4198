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
    /// A 5 reels x 3 rows engine of 100-pixel icons at 60 frames a second, driven frame by frame.
    /// </summary>
    internal class ReelRig
    {
        public const int Reels = 5;
        public const int Rows = 3;

        public readonly ManualFramePulse Pulse = new ManualFramePulse();
        public readonly IconsList Icons = new IconsList();
        public readonly DefaultIconEnumerator Enumerator = new DefaultIconEnumerator(Reels, Rows);
        public readonly ReelEngine Engine;
        private uint _frame;

        public ReelRig()
        {
            // Initial icons 1..15 by rows, spun icons 20..34.
            Enumerator.SetInitialReels(ByRows(1));
            Enumerator.SetSpinedReels(ByRows(20));
            var config = new DefaultReelsConfig(Vector2D.Zero, new Vector2D(Reels * 100, Rows * 100), new Vector2D(100, 100), Reels, Rows);
            Engine = new ReelEngine(null, Icons, new IconsList(), new NoIcons(), config, Enumerator);
        }

        public static List<List<int>> ByRows(int first)
        {
            var rows = new List<List<int>>();
            for (int row = 0; row < Rows; row++)
            {
                rows.Add(Enumerable.Range(first + row * Reels, Reels).ToList());
            }
            return rows;
        }

        /// <summary>
        /// Runs frames until the condition holds; false when it never does within a minute.
        /// </summary>
        public bool RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 3600 && !condition(); i++)
            {
                Frame();
            }
            return condition();
        }

        public void Frame()
        {
            var elapsed = TimeSpan.FromMilliseconds(1000.0 / 60);
            Pulse.Pulsate(++_frame, (float)elapsed.TotalMilliseconds);
            Engine.Update(new GameTime(TimeSpan.FromTicks(elapsed.Ticks * _frame), elapsed));
        }
    }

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

    internal class LinesList : IReelsLinesObject
    {
        public List<ColoringLine> DrawableLines { get; } = new List<ColoringLine>();
        public AbstractIntervalAction AddLinesToDraw(IEnumerable<ColoringLine> lines) => new FuncAction(() => DrawableLines.AddRange(lines));
        public AbstractIntervalAction ClearLines() => new FuncAction(() => DrawableLines.Clear());
    }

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
