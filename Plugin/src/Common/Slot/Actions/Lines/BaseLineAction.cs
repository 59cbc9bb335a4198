/*
 * Holds the engine, line renderer and spin config shared by line actions. It also supplies
 * AddDrawableLines, which derived Build methods put into their sequences to replace the lines the
 * renderer draws.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal abstract class BaseLineAction : BaseAction
    {
        protected ReelEngine Engine { get; private set; }
        protected IReelsLinesObject LineRenderer { get; private set; }
        protected ISpinConfig Config { get; private set; }

        protected BaseLineAction(ReelEngine engine, IReelsLinesObject lineRenderer,
                                 ISpinConfig config)
        {
            Engine = engine;
            LineRenderer = lineRenderer;
            Config = config;
        }

        /// <summary>
        /// Clears before adding so lines from the previous draw do not build up.
        /// </summary>
        protected AbstractIntervalAction AddDrawableLines(IEnumerable<ColoringLine> lines)
        {
            // The lambda captures lines, so the lines are added when this step runs, not when
            // AddDrawableLines is called.
            return new SequenceAction(new ClearLinesAction(LineRenderer), new FuncAction(
                () => { LineRenderer.DrawableLines.AddRange(lines); }));
        }
    }
}
