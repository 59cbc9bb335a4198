/*
 * Queues calls to the animation, braking, accelerating and render systems as closures that capture
 * their arguments. Update then runs every queued call in the order it was queued, so the systems
 * receive these changes only at the point in the frame where this system updates.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Runs the commands given to the reel engine between frames at the start of the next engine
    /// update, in the order given.
    /// </summary>
    public class CommandSystem : AbstractSystem
    {
        private readonly AnimationSystem _animationSystem;
        private readonly BrakingSystem _brakingSystem;
        private readonly AcceleratingSystem _acceleratingSystem;
        private readonly UpdateRenderSystem _renderSystem;
        /// <summary>
        /// Pending calls, first in first out; each keeps the arguments given when it was queued.
        /// </summary>
        private readonly Queue<Action> _commands = new Queue<Action>();

        public CommandSystem(Engine engine, AnimationSystem animationSystem, BrakingSystem brakingSystem, AcceleratingSystem acceleratingSystem, UpdateRenderSystem renderSystem)
            : base(engine)
        {
            _animationSystem = animationSystem;
            _brakingSystem = brakingSystem;
            _acceleratingSystem = acceleratingSystem;
            _renderSystem = renderSystem;
        }

        public void StartReel(int reel, Vector2D velocity, float time)
        {
            _commands.Enqueue(() => _acceleratingSystem.StartReel(reel, velocity, time));
        }

        public void AccelerateReel(int reel, Vector2D velocity, float time)
        {
            _commands.Enqueue(() => _acceleratingSystem.AccelerateReel(reel, velocity, time));
        }

        public void StopReel(int reel)
        {
            _commands.Enqueue(() => _brakingSystem.StopReel(reel));
        }

        public void StartAnimation(Entity entity, FastString animation)
        {
            _commands.Enqueue(() => _animationSystem.StartAnimation(entity, animation));
        }

        public void StopAnimation(Entity entity, FastString animation)
        {
            _commands.Enqueue(() => _animationSystem.StopAnimation(entity, animation));
        }

        public void StopAllAnimations()
        {
            // The method group is bound to the animation system now, and there are no arguments to
            // capture.
            _commands.Enqueue(_animationSystem.StopAllAnimations);
        }

        public void SetVisible(Entity entity, bool visible)
        {
            _commands.Enqueue(() => _renderSystem.SetVisible(entity, visible));
        }

        public override void Update(GameTime time)
        {
            // Count is read on every pass, so a call queued by a running command also runs in this
            // Update.
            while (_commands.Count > 0)
            {
                _commands.Dequeue()();
            }
        }
    }
}
