/*
 * Combines several reel engines behind one set of events. It subscribes to each engine's reel and
 * slot events and re-raises them together with an EngineInfo that holds the engine's index and
 * instance. Each event starts with an empty handler, so raising it needs no null check.
 */
using System;
using System.Collections.ObjectModel;
using ReelsEngine;

namespace Plugin.Common.Slot.MultiEngine
{
    class MultiReelEngines
    {
        public event Action<EngineInfo, int> ReelStopped = (a, b) => { };
        public event Action<EngineInfo, int> ReelAccelerated = (a, b) => { };
        public event Action<EngineInfo, int> ReelDirectionChanged = (a, b) => { };
        public event Action<EngineInfo> SlotsStopped = a => { };
        public event Action<EngineInfo> SlotsAccelerated = a => { };

        public readonly ReadOnlyCollection<ReelEngine> ReelEngines;

        public MultiReelEngines(ReelEngine[] engines)
        {
            ReelEngines = new ReadOnlyCollection<ReelEngine>(engines);
            for(int i = 0; i < engines.Length; i++)
            {
                var currentEngine = engines[i];
                // A new info is created on each loop pass, so each lambda captures its own
                // engine's index rather than a shared loop variable.
                var info = new EngineInfo(i, currentEngine);

                currentEngine.ReelAccelerated += reel => ReelAccelerated(info, reel);
                currentEngine.ReelStoped += reel => ReelStopped(info, reel);
                currentEngine.ReelDirectionChange += reel => ReelDirectionChanged(info, reel);
                currentEngine.SlotsStoped += () => SlotsStopped(info);
                currentEngine.SlotsAccelerated += () => SlotsAccelerated(info);
            }
        }
    }

    /// <summary>
    /// Pairs an engine with its position in the engines array that was passed to MultiReelEngines.
    /// </summary>
    struct EngineInfo
    {
        public readonly int Index;
        public readonly ReelEngine Engine;

        public EngineInfo(int index, ReelEngine engine)
        {
            Index = index;
            Engine = engine;
        }
    }
}
