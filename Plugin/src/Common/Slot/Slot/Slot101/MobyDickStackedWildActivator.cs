/*
 * Builds the action that flashes a fully stopped reel. Each force-stopped entity on that reel is
 * given a raised draw index, has its animation restarted, and is restored after a pause, with the
 * bottom line starting first. Load must run before Activate to find the "wild_stop" sound, and
 * Initialize must run before Activate to set the engine and drawable index.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickStackedWildActivator
    {
        private BaseSoundSceneObject _sound;
        private ReelEngine _reelEngine;
        private Evtero.Entities.Index _drawIndex;

        public void Load(SceneObject scene)
        {
            var soundComplexRoot = scene.FindById<SceneObject>("wild_stop");
            // Uses the found node itself if it is a sound object; otherwise it casts the node's
            // first component, and that cast throws if the component is not a sound object.
            _sound = soundComplexRoot as BaseSoundSceneObject ??
                     (BaseSoundSceneObject) soundComplexRoot.Components.All[0];
        }

        public void Initialize(ReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
            _drawIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        public AbstractIntervalAction Activate(int reel)
        {
            var plans = new List<AbstractIntervalAction>();
            for (int line = _reelEngine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                var entity = _reelEngine.GetForceStopedEntity(reel, line);
                if (entity != null)
                {
                    // The entity's draw value is read now, when the plan is built, and written
                    // back after the 700 pause.
                    int draw = entity.Get<int>(_drawIndex);
                    int index = _reelEngine.ReelConfig.LineCount - line - 1;
                    var plan = new SequenceAction(
                        new EmptyAction(index * 100),
                        new FuncAction(() => entity.Set(_drawIndex, 19 + index)),
                        new FuncAction(() => _reelEngine.StopAnimation(entity, string.Empty)),
                        new FuncAction(() => _reelEngine.StartAnimation(entity, string.Empty)),
                        new EmptyAction(700),
                        new FuncAction(() => entity.Set(_drawIndex, draw)),
                        new FuncAction(() => _reelEngine.StopAnimation(entity, string.Empty))
                        );
                    plans.Add(plan);
                }
            }
            // If no entity was force-stopped, an empty action is returned and the sound is never
            // played.
            if (plans.Count > 0)
            {
                // The sound is stopped before it plays, so a sound already running restarts. All
                // cell plans then run in parallel.
                return new SequenceAction(Sounds.Stop(_sound), Sounds.Play(_sound), new ParallelAction(plans),
                                          Sounds.Stop(_sound));
            }
            return new EmptyAction();
        }
    }
}
