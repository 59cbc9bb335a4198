/*
 * An animation system that finds the scene icon for an entity from its reel index and draw index,
 * then looks up the named action on that icon. On start, the action is added to the animation set
 * of every process-animation entity and begun. It is also stored as the entity's DrawAnimation
 * component, and OnAnimationStarted is raised. Stopping reverses this and raises
 * OnAnimationStopped.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    public class WildMonkeysAnimationSystem:AnimationSystem
    {
        /// <summary>
        /// Component index used to read the reel number stored on each icon entity.
        /// </summary>
        private readonly Index _reelIndex;
        private readonly Index _processAnimationIndex;
        private readonly IIconModel _iconModel;

        public event Action<Entity> OnAnimationStarted;
        public event Action<Entity> OnAnimationStopped;

        public WildMonkeysAnimationSystem(Engine engine, IIconModel iconModel)
            : base(engine, iconModel)
        {
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _processAnimationIndex = engine.GetComponentIndex(ComponentNames.ProcessAnimation);
            _iconModel = iconModel;
        }

        /// <summary>
        /// The icon model takes the draw index first and the reel index last.
        /// </summary>
        protected SceneObject GetSceneIcon(int reelIndex, int drawIndex)
        {
            return _iconModel.Icon(drawIndex, true, reelIndex);
        }

        public override void StartAnimation(Entity entity, FastString animation)
        {
            if (entity == null)
            {
                return;
            }
            var drawIndex = entity.Get<int>(base.drawIndex);
            var reelIndex = entity.Get<int>(_reelIndex);

            var icon = GetSceneIcon(reelIndex, drawIndex);

            // A missing icon, a null animation name or an icon without that action makes the start
            // a silent no-op. No component is added and no event is raised.
            if (icon == null ||
                animation==null||
                !icon.Actions.TryGetValue(animation, out var drawAnimation))
            {
                return;
            }

            foreach (var processAnimationEntity in processAnimationEntities.Array)
            {
                var processAnimation = processAnimationEntity.Get<SetArray<AbstractIntervalAction>>(_processAnimationIndex);
                // Begin is called only when Add reports that the action was added. An action that
                // is already in the set is not restarted.
                if (processAnimation.Add(drawAnimation))
                {
                    drawAnimation.Begin();
                }
            }
            // The component and the event happen even when there are no process-animation
            // entities. In that case the action is stored but never begun.
            entity.AddComponent(ComponentNames.DrawAnimation, drawAnimation);
            OnAnimationStarted?.Invoke(entity);
        }

        /// <summary>
        /// Unlike StartAnimation, there is no null check, so the entity must be non-null.
        /// </summary>
        public override void StopAnimation(Entity entity, FastString animation)
        {
            var drawIndex = entity.Get<int>(base.drawIndex);
            var reelIndex = entity.Get<int>(_reelIndex);

            var icon = GetSceneIcon(reelIndex, drawIndex);
            if (icon != null && icon.Actions.TryGetValue(animation, out var drawAnimation))
            {
                foreach (var processAnimationEntity in processAnimationEntities.Array)
                {
                    var animations = processAnimationEntity.Get<SetArray<AbstractIntervalAction>>(_processAnimationIndex);
                    animations.Remove(drawAnimation);
                    // End is called once per process-animation entity. With several such entities
                    // the same action is ended several times, and with none it is not ended.
                    drawAnimation.End();
                }
                entity.RemoveComponent(ComponentNames.DrawAnimation);
                OnAnimationStopped?.Invoke(entity);
            }
        }
    }
}
