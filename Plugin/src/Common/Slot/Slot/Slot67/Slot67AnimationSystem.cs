/*
 * Extends the base animation system so that each icon animation also drives a state-machine
 * overlay, looked up in the icon model's StateMachines map by the icon's scene object.
 * StartAnimation and StopAnimation read the entity's draw and reel indices, resolve the scene
 * icon, raise their event, and only when the icon holds an action of that animation name run the
 * start or stop path and add or remove the DrawAnimation component. The StartAnimations and
 * StopAnimations overrides show or stop-and-hide the overlay, then defer to the base.
 */
using System;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.Systems;
using XLog;

namespace Plugin.Common.Slot.Slot.Slot67
{
    /// <summary>
    /// Animation system that also shows the per-icon state-machine overlay while an icon animates,
    /// and hides and stops it afterwards.
    /// </summary>
    public class Slot67AnimationSystem : AnimationSystem
    {
        public event Action<Entity> OnAnimationStarted;
        public event Action<Entity> OnAnimationStopped;
        /// <summary>
        /// Set by a cast in the constructor, so passing an icon model of any other type throws
        /// there.
        /// </summary>
        private readonly Slot67IconModel _iconModel;
        private readonly Index _reelIndex;

        public Slot67AnimationSystem(Engine engine, IIconModel iconModel) : base(engine, iconModel)
        {
            // Resolved once here, so each call reads the entity's reel index without looking the
            // component up again.
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _iconModel = (Slot67IconModel)iconModel;
        }

        /// <summary>
        /// A complex render-target icon takes priority over the regular icon for this cell.
        /// </summary>
        protected SceneObject GetSceneIcon(int reelIndex, int drawIndex)
        {
            // Only drawIndex decides whether a complex render-target icon exists; reelIndex
            // matters only for the regular-icon fallback.
            return 
                _iconModel.GetComplexRenderTargetIcon(drawIndex) ??
                _iconModel.Icon(reelIndex, drawIndex, true);
        }

        public override void StartAnimation(Entity entity, FastString animation)
        {
            int drawIndex = entity.Get<int>(this.drawIndex);
            int reelIndex = entity.Get<int>(_reelIndex);
            SceneObject sceneIcon = GetSceneIcon(reelIndex, drawIndex);

            // The event is raised even when the icon has no matching animation.
            if (OnAnimationStarted != null)
            {
                OnAnimationStarted(entity);
            }
            AbstractIntervalAction animationAction = null;
            if (sceneIcon != null && sceneIcon.Actions.TryGetValue(animation, out animationAction))
            {
                // The start path gets the system's whole processed-entity array, not only this
                // entity.
                var entities = processAnimationEntities.Array;
                StartAnimations(sceneIcon, entities, animationAction);
                // Recording the running action on the entity pairs with the removal in
                // StopAnimation.
                entity.AddComponent(ComponentNames.DrawAnimation, animationAction);
            }
        }
        protected override void StartAnimations(SceneObject sceneIcon, Entity[] entities, AbstractIntervalAction action)
        {
            if (sceneIcon != null)
            {
                SceneObject animObj = null;
                // Icons with no overlay entry go straight to the base start.
                if (_iconModel.StateMachines.TryGetValue(sceneIcon, out animObj))
                {
                    // The overlay is made visible before the base starts the animation, so it
                    // shows from the first frame.
                    _iconModel.StateMachines[sceneIcon].Visible = true;
                }
            }
            base.StartAnimations(sceneIcon, entities, action);
        }
        public override void StopAllAnimations()
        {
            // Stops and hides every overlay, not only the ones that are animating.
            foreach (var animObj in _iconModel.StateMachines.Values)
            {
                animObj.PostStateMachineEvent("stop");
                animObj.Visible = false;
            }
            base.StopAllAnimations();
        }
        public override void StopAnimation(Entity entity, FastString animation)
        {
            var drawIndex = entity.Get<int>(this.drawIndex);
            int reelIndex = entity.Get<int>(_reelIndex);
            var sceneIcon = GetSceneIcon(reelIndex, drawIndex);

            // Raised before the icon lookup, so listeners hear of a stop even when no action
            // matches.
            if (OnAnimationStopped != null)
            {
                OnAnimationStopped(entity);
            }
            AbstractIntervalAction animationAction = null;
            if (sceneIcon != null && sceneIcon.Actions.TryGetValue(animation, out animationAction))
            {
                var entities = processAnimationEntities.Array;
                StopAnimations(sceneIcon, entities, animationAction);
                // Removed only when a matching action was found, the same condition under which
                // StartAnimation added it.
                entity.RemoveComponent(ComponentNames.DrawAnimation);
            }
        }

        protected override void StopAnimations(SceneObject sceneIcon, Entity[] entities, AbstractIntervalAction action)
        {
            if (sceneIcon != null)
            {
                SceneObject animObj = null;
                if (_iconModel.StateMachines.TryGetValue(sceneIcon, out animObj))
                {
                    SceneObject animationObj = _iconModel.StateMachines[sceneIcon];
                    // Does for one icon what StopAllAnimations does for every overlay: post
                    // "stop", then hide.
                    animationObj.PostStateMachineEvent("stop");
                    animationObj.Visible = false;
                }
            }

            base.StopAnimations(sceneIcon, entities, action);
        }

    }
}
