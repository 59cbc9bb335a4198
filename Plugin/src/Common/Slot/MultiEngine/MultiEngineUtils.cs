/*
 * Builds composite actions over a list of reel engines, plus a few scene and config helpers. The
 * per-engine factory is called only for engines whose Active flag is set. It receives the engine's
 * position in the full list, so inactive engines leave gaps in the indices. When no engine is
 * active, an EmptyAction is returned instead of an empty parallel or series action. Callers use
 * these methods to run one sub-action per engine, either at the same time or one after another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.MultiEngine.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.MultiEngine
{
    static class MultiEngineUtils
    {
        public static AbstractIntervalAction CreateAllEnginesParallelAction(IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            List<AbstractIntervalAction> actions = CreateAllEnginesActionList(engines, singleEngineFunc);
            if (actions.Count <= 0)
                return new EmptyAction();

            return new ParallelAction(actions);
        }

        public static AbstractIntervalAction CreateAllEnginesSeriesAction(IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            var actions = CreateAllEnginesActionList(engines, singleEngineFunc);
            if (actions.Count <= 0)
                return new EmptyAction();

            return new SeriesAction(actions);
        }

        /// <summary>
        /// One MultiAnticipationParameter is created per call and passed to every active engine's
        /// action, so all stops in the series share its state.
        /// </summary>
        public static AbstractIntervalAction CreateActicipationAllEnginesSeriesAction(IReadOnlyList<ReelEngine> engines, ReadOnlyCollection<IGameConfig> gameConfigs,
            Func<int, MultiAnticipationParameter, AbstractIntervalAction> singleEngineFunc)
        {
            // The parameter is sized by the largest anticipation icon count over all configs,
            // inactive engines included: counts 2 and 3 give 3. LINQ Max throws
            // InvalidOperationException when gameConfigs is empty.
            var anticipationParameter = new MultiAnticipationParameter(gameConfigs.Select(gameConfig => gameConfig.AnticipationConfig.AnticipationIcons.Length).Max());

            var actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < engines.Count; i++)
            {
                if (engines[i].Active) {
                    actions.Add(singleEngineFunc(i, anticipationParameter));
                }
            }

            if (actions.Count <= 0)
                return new EmptyAction();

            return new SeriesAction(actions);
        }

        private static List<AbstractIntervalAction> CreateAllEnginesActionList(IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            var actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < engines.Count; i++)
            {
                if (engines[i].Active) {
                    actions.Add(singleEngineFunc(i));
                }
            }
            return actions;
        }

        /// <summary>
        /// The templates are formatted with the index, so "slot_start_{0}" with index 1 finds
        /// slot_start_1. The new render object is placed at the start marker's position and added
        /// under the holder.
        /// </summary>
        public static IconsSceneObject AppendIconsSceneObject(SceneObject rootScene,
            Func<int, IconsSceneObject> renderObjFunc,
            string startNameTemplate, string holderNameTemplate, int index)
        {
            var slotStart = rootScene.BFSearch<SceneObject>(string.Format(startNameTemplate, index));
            var holder = rootScene.BFSearch<SceneObject>(string.Format(holderNameTemplate, index));

            var iconsRenderObj = renderObjFunc(index);
            iconsRenderObj.Model.Position = slotStart.Model.Position;

            holder.AddChild(iconsRenderObj);

            return iconsRenderObj;
        }


        public static ISpinConfig GetSpinConfig(SlotStateProvider slotState, IGameConfig config)
        {
            // Autospins use the free-spin config, and every other spin uses the regular one.
            if (!slotState.IsAutospins)
                return config.RegularSpinConfig;

            return config.FreeSpinConfig;
        }

        public static bool IsLastRotationEngine(IReadOnlyList<ReelEngine> reelEngines, int currentEngineIndex)
        {
            // Reports whether the given index is the highest active engine: with Active flags
            // true, false, true, false the last index is 2. If no engine is active, lastIndex
            // stays 0, so index 0 reports true.
            var lastIndex = 0;
            for (int i = 0; i < reelEngines.Count; i++)
            {
                if(reelEngines[i].Active)
                {
                    lastIndex = i;
                }
            }

            return currentEngineIndex == lastIndex;
        }
    }
}
