/*
 * Runs icon animations for reel entities. Starting an animation finds the entity's icon in the
 * icon model by drawable index and reel and takes that icon's action of the given name. The action
 * is placed into the ProcessAnimation set of every entity that has one, and the entity is marked
 * with a DrawAnimation component; stopping reverses both. Update steps each action in every set by
 * the elapsed milliseconds and begins it again once it is done, so animations loop until stopped.
 * The started and stopped events fire for the marked entity.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Plays icon animations: an animation started on an entity is the icon's named action; it
    /// runs in the process-animation set, over again, until it is stopped.
    /// </summary>
    public class AnimationSystem : AbstractSystem
    {
        public event Action<Entity> OnAnimationStarted;
        public event Action<Entity> OnAnimationStopped;

        protected readonly Index drawIndex;
        protected readonly Index reelIndex;
        protected readonly Index processAnimationIndex;
        protected readonly Index drawAnimationIndex;
        protected readonly IArrayHolder<Entity> processAnimationEntities;
        /// <summary>
        /// Entities marked by StartAnimation; StopAllAnimations removes the mark from each of them.
        /// </summary>
        protected readonly IArrayHolder<Entity> animatedEntities;
        protected readonly IIconModel iconModel;

        public AnimationSystem(Engine engine, IIconModel iconModel) : base(engine)
        {
            this.iconModel = iconModel;
            drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
            reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            processAnimationIndex = engine.GetComponentIndex(ComponentNames.ProcessAnimation);
            drawAnimationIndex = engine.GetComponentIndex(ComponentNames.DrawAnimation);
            processAnimationEntities = engine.GetEntities(engine.GetFilterByIndex(processAnimationIndex));
            animatedEntities = engine.GetEntities(engine.GetFilterByIndex(drawAnimationIndex));
        }

        /// <summary>
        /// Does nothing for an icon without the named action.
        /// </summary>
        public virtual void StartAnimation(Entity entity, FastString animation)
        {
            // The same lookup as in StopAnimation, so a stop finds the very action its start
            // added.
            var icon = iconModel.Icon(entity.Get<int>(drawIndex), true, entity.Get<int>(reelIndex));
            AbstractIntervalAction action;
            if (icon == null || !icon.Actions.TryGetValue(animation, out action))
            {
                return;
            }
            // The action joins the set of every ProcessAnimation entity, not just this one, and
            // the same action object is recorded on this entity as its DrawAnimation.
            StartAnimations(icon, processAnimationEntities.Array, action);
            entity.AddComponent(ComponentNames.DrawAnimation, action);
            if (OnAnimationStarted != null)
            {
                OnAnimationStarted(entity);
            }
        }

        public virtual void StopAnimation(Entity entity, FastString animation)
        {
            var icon = iconModel.Icon(entity.Get<int>(drawIndex), true, entity.Get<int>(reelIndex));
            AbstractIntervalAction action;
            if (icon == null || !icon.Actions.TryGetValue(animation, out action))
            {
                return;
            }
            // Entities showing the same icon share this action object, so stopping it for any one
            // of them takes it out of every set.
            StopAnimations(icon, processAnimationEntities.Array, action);
            entity.RemoveComponent(ComponentNames.DrawAnimation);
            if (OnAnimationStopped != null)
            {
                OnAnimationStopped(entity);
            }
        }

        public virtual void StopAllAnimations()
        {
            foreach (var entity in processAnimationEntities.Array)
            {
                var animations = entity.Get<SetArray<AbstractIntervalAction>>(processAnimationIndex);
                // Each playing action is ended before its set is cleared, so none is left partway
                // through.
                foreach (var action in animations.Array)
                {
                    action.End();
                }
                animations.Clear();
            }
            // After that, every marked entity loses its mark and raises the stop event, whether or
            // not its action was in a set.
            foreach (var entity in animatedEntities.Array)
            {
                entity.RemoveComponent(ComponentNames.DrawAnimation);
                if (OnAnimationStopped != null)
                {
                    OnAnimationStopped(entity);
                }
            }
        }

        /// <summary>
        /// An action already playing is not restarted.
        /// </summary>
        protected virtual void StartAnimations(SceneObject sceneIcon, Entity[] entities, AbstractIntervalAction action)
        {
            foreach (var entity in entities)
            {
                // Begin runs once for each set the action newly joins, so with several
                // ProcessAnimation entities a single start can begin it more than once.
                if (entity.Get<SetArray<AbstractIntervalAction>>(processAnimationIndex).Add(action))
                {
                    action.Begin();
                }
            }
        }

        protected virtual void StopAnimations(SceneObject sceneIcon, Entity[] entities, AbstractIntervalAction action)
        {
            foreach (var entity in entities)
            {
                // End runs once for each set the action actually left; sets that did not hold it
                // are skipped.
                if (entity.Get<SetArray<AbstractIntervalAction>>(processAnimationIndex).Remove(action))
                {
                    action.End();
                }
            }
        }

        public override void Update(GameTime time)
        {
            // Animations step in milliseconds, unlike braking curves, which step by one per
            // update.
            var elapsed = (float)time.ElapsedTime.TotalMilliseconds;
            foreach (var entity in processAnimationEntities.Array)
            {
                foreach (var action in entity.Get<SetArray<AbstractIntervalAction>>(processAnimationIndex).Array)
                {
                    // Beginning a finished action again before stepping it is what makes each
                    // animation loop.
                    if (action.IsDone)
                    {
                        action.Begin();
                    }
                    action.Step(elapsed);
                }
            }
        }
    }
}
