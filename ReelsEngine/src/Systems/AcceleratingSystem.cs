/*
 * Ramps reel entity velocities through VelocityInterpolation components. StartReel and StartEntity
 * zero the velocity and attach an eased ramp up to a target, dropping any braking ramp;
 * AccelerateReel ramps moving entities linearly from their current velocity. Each Update writes
 * each ramp's value into the velocity and steps it, and a finished ramp is removed and reported
 * per entity. Finished entities are counted per reel until LineCount is reached.
 */
using System;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    public class AcceleratingSystem : AbstractSystem
    {
        public event Action<int> ReelAccelerated;
        public event Action<Entity> EntityAccelerated;

        Index velocityIndex;
        Index velocityInterpolationIndex;
        Index reelIndex;
        Index lineIndex;

        Filter acceleratableFilter;
        Filter stopedFilter;
        Filter movedFilter;

        IArrayHolder<Entity> acceleratables;
        IArrayHolder<Entity> stopables;
        IArrayHolder<Entity> movables;

        private InternalReelsConfig config;
        /// <summary>
        /// Finished entities per reel since the last ReelAccelerated; sized by ReelCount, so reel
        /// numbers must be below it.
        /// </summary>
        private int[] acceleratedLineCount;

        public AcceleratingSystem(Engine engine, InternalReelsConfig config) : base(engine)
        {
        	this.config = config;
			this.acceleratedLineCount = new int[config.ReelCount];
			
            velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            velocityInterpolationIndex = engine.GetComponentIndex(ComponentNames.AccelerationInterpolate);
            lineIndex = engine.GetComponentIndex(ComponentNames.LineIndex);
            reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);

            // Acceleratables carry velocity, ramp and reel; stopables need only a reel index, so
            // starting touches every entity of the reel; movables carry reel and velocity.
            acceleratableFilter = engine.GetFilterByIndex(new[] {velocityIndex, velocityInterpolationIndex, reelIndex});
            acceleratables = engine.GetEntities(acceleratableFilter);
            stopedFilter = engine.GetFilterByIndex(new[] {reelIndex});
            stopables = engine.GetEntities(stopedFilter);
            movedFilter = engine.GetFilterByIndex(new[] {reelIndex, velocityIndex});
            movables = engine.GetEntities(movedFilter);
        }

        private void StartEntity(Entity entity, Vector2D velocity, float time, Func<float, float, float, float> easing)
        {
			entity.RemoveComponent(ComponentNames.BrakingInterpolate);
            var interp = new VelocityInterpolation()
				.WithParameters(time, Vector2D.Zero, velocity, Vector2D.LinearInterpolation)
				.WithTimeFunction(easing);

            // Velocity starts at zero, matching the ramp's zero start value, and RelocatedFlag is
            // reset to 0.
            entity.AddComponent(ComponentNames.Velocity, Vector2D.Zero);
            entity.AddComponent(ComponentNames.MaxVelocity, velocity);
            entity.AddComponent(ComponentNames.RelocatedFlag, 0);
            entity.AddComponent(ComponentNames.AccelerationInterpolate, interp);
        }

        public void StartReel(int reel, Vector2D velocity, float time)
        {
            foreach (var entity in stopables.Array)
            {
                if (entity.Get<int>(reelIndex) == reel)
                {
                    StartEntity(entity, velocity, time, config.GetStartEasing(reel));
                }
            }
        }

        public void StartEntity(int reel, int line, Vector2D velocity, float time)
        {
            foreach (var entity in stopables.Array)
            {
                if ((entity.Get<int>(reelIndex) == reel) && (entity.Get<int>(lineIndex) == line))
                {
                    StartEntity(entity, velocity, time, config.GetStartEasing(reel));
                }
            }
        }

        public void AccelerateReel(int reel, Vector2D velocity, float time)
        {
            foreach (var entity in movables.Array)
            {
                if (entity.Get<int>(reelIndex) == reel)
                {
                    var curVelocity = entity.Get<Vector2D>(velocityIndex);
                    // Uses a linear time function, dx*t + s, rather than the configured start
                    // easing.
                    var interp = new VelocityInterpolation().WithParameters(time, curVelocity, velocity, Vector2D.LinearInterpolation).WithTimeFunction((t, s, dx) => dx * t + s);
                    entity.AddComponent(ComponentNames.AccelerationInterpolate, interp);
                }
            }
        }

        public override void Update(GameTime time)
        {
            foreach (var entity in acceleratables.Array)
            {
                var interp = entity.Get<VelocityInterpolation>(velocityInterpolationIndex);
                // The value is written before stepping, so the first frame uses the start value;
                // the ramp advances one unit per Update, not by elapsed time.
                if (!interp.IsDone)
                {
                    entity.Set(velocityIndex, interp.Value);
                    interp.Step(1);
                }
                else
                {
                    // A zero-length ramp is done before any step, so one empty step gives it its
                    // end value.
                    interp.Step(0);
                    entity.Set(velocityIndex, interp.Value);
                    entity.RemoveComponent(ComponentNames.AccelerationInterpolate);
                    if (EntityAccelerated != null)
                    {
                        EntityAccelerated(entity);
                    }
                    var reelNumber = entity.Get<int>(reelIndex);
                    // With LineCount 4, the fourth finished entity on reel 2 raises
                    // ReelAccelerated(2) and resets the count; finishes from AccelerateReel count
                    // too.
                    if (++acceleratedLineCount[reelNumber] >= config.LineCount)
                    {
                        acceleratedLineCount[reelNumber] = 0;
                        if (ReelAccelerated != null)
                        {
                            ReelAccelerated(reelNumber);
                        }
                    }
                }
            }
        }
    }
}
