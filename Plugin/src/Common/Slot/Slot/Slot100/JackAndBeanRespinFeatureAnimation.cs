/*
 * Drives the scene side of the respin feature: beans flying out, sticky wild entities, an info
 * popup over a fade, the growing sound and the background sound. Scene objects are found once in
 * the constructor and shared by all actions. Every public method except ClearWilds returns an
 * action that does its work only when run. Sticky wilds created by RecoveryWilds, BeansAnimation
 * or BeanstalkAnimation get static indexes from ApplyWilds by adding RespinStaticOffset;
 * ClearWilds subtracts the offset back onto the stopped icons and unregisters the wilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanRespinFeatureAnimation
    {

        private readonly SceneObject[] _beans;
        private readonly SceneObject _info;
        private readonly SceneObject _growing;
        private readonly FadeSceneObject _fade;
        private readonly SceneObject _fsBg;
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanRespinFeatureAnimation(SceneObject scene, JackAndBeanSlotParams parameters)
        {
            _parameters = parameters;
            _info = scene.FindById<SceneObject>("wild_respins");
            _growing = scene.FindById<SceneObject>("growing_feature_sound");
            // The fade is drawn one order below the info object so it sits behind the popup. It
            // shares the popup's parent and stays hidden until ShowRespinInfo.
            _fade = new FadeSceneObject(_info.Game, _info.ContentManager, 0.75f);
            _fade.DrawOrder = _info.DrawOrder - 1;
            _fade.Visible = false;
            _info.SceneParent.AddChild(_fade);
            _fsBg = scene.BFSearch<SceneObject>("fs_bg");
            // GetFlyAnimation takes beans by the target icon's position in the list, so it needs
            // at least as many beans as target icons.
            _beans = scene.FindAllByPattern("bean_{0}").ToArray();
        }

        public AbstractIntervalAction RecoveryWilds(List<IconIndex> icons, ReelEngine reelEngine)
        {
            return new FuncAction(() =>
            {
                foreach(var icon in icons)
                    reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, icon.DrawableIndex);
            });
        }

        public AbstractIntervalAction BeansAnimation(IconIndex icon, List<IconIndex> icons, ReelEngine reelEngine)
        {
            var drawIdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var stopedEntity = reelEngine.GetStopedEntity(icon.Reel, icon.Line);
            var sound = reelEngine.IconModel.GetIconSound(icon.DrawableIndex);
            // This is the icon animation's duration minus the 800 ms wait, the 1000 ms flight and
            // 1 ms, so the final step lands just before that animation ends. A 3000 ms animation
            // leaves 1199 ms.
            var extendedStopDuration = reelEngine.IconModel.Icon(icon.DrawableIndex, true).Actions[FastString.Empty].Duration - 800f - 1000f - 1f;
            return new SequenceAction(
                new FuncAction(() =>
                {
                    if (stopedEntity != null)
                    {
                        // The handler starts as null so the lambda can unsubscribe itself. It
                        // reacts only to the trigger entity, switches it to RespinEmptyWildId once
                        // its animation stops, and then detaches.
                        Action<Entity> action = null;
                        action = entity =>
                        {
                            if (entity == stopedEntity)
                            {
                                stopedEntity.Set(drawIdx, _parameters.RespinEmptyWildId);
                                reelEngine.AnimationStopped -= action;
                            }
                        };
                        reelEngine.AnimationStopped += action;

                        reelEngine.StartAnimation(stopedEntity);
                    }

                    if(sound!=null)
                        sound.Play();
                }),
                 new EmptyAction(800f),
                 new ParallelAction(GetFlyAnimation(icon, icons, reelEngine, 1000f).ToList()),
                 new FuncAction(() =>
                 {
                     foreach(var bean in _beans)
                         bean.PostStateMachineEvent("default");

                     foreach (var iconIdx in icons)
                     {
                         var entity = reelEngine.CreateStickyWildIconEntity(iconIdx.Reel, iconIdx.Line, iconIdx.DrawableIndex);
                         if (entity != null)
                             reelEngine.StartAnimation(entity);
                     }
                 }),
                 new EmptyAction(extendedStopDuration),
                 new FuncAction(() =>
                 {
                     if(stopedEntity!=null)
                         reelEngine.StopAnimation(stopedEntity);

                     if(sound!=null)
                         sound.Stop();
                 })
 );
        }

        private IEnumerable<AbstractIntervalAction> GetFlyAnimation(IconIndex icon, List<IconIndex> icons, ReelEngine reelEngine, float duration)
        {
            var p0 = reelEngine.GetIconMiddlePosition(icon);

            for (var i = 0; i < icons.Count; i++)
            {
                var p2 = reelEngine.GetIconMiddlePosition(icons[i]);
                // The control point sits midway between start and target horizontally at Y 0, so
                // each bean curves toward Y 0 on its way.
                var p1 = new Vector2D( 0.5f * (p0.X + p2.X), 0);
                var bean = _beans[i];

                // Show and move are both yielded into the caller's ParallelAction, so a bean
                // starts moving as it is shown.
                yield return new FuncAction(() => bean.PostStateMachineEvent("show"));

                yield return new QuadraticBezierMoveAction(bean, duration, p0, p1, p2);
            }
        }

        /// <summary>
        /// The fade is visible only while the info object's "show" state runs and is awaited.
        /// </summary>
        public AbstractIntervalAction ShowRespinInfo()
        {
            return new SequenceAction(
                new FuncAction(() => { _fade.Visible = true; }),
                _info.PostStateMachineEventAndWait("show"),
                new FuncAction(() => { _fade.Visible = false; }));            
        }

        /// <summary>
        /// Regular spins restart the looping start-spin sound. Free spins post "gift_sound" or
        /// "show" to the free-spin background instead.
        /// </summary>
        public AbstractIntervalAction RestoreBgSound(GameEnvironment gameEnvironment, bool isRegular, bool isGift)
        {
            return isRegular 
                ? ActionPlans.Sounds.PlayLooping(gameEnvironment.RegularSpinSoundModel.GetStartSpinSound())
                : new FuncAction(() => _fsBg.PostStateMachineEvent(isGift?"gift_sound" : "show"));
        }

        /// <summary>
        /// An existing sticky entity at a position keeps its entity and gets the new drawable
        /// index; otherwise one is created. The growing sound restarts for each icon.
        /// </summary>
        public AbstractIntervalAction BeanstalkAnimation(List<IconIndex> icons, ReelEngine reelEngine)
        {
            return new FuncAction(() =>
            {
                var idx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

                foreach (var iconIdx in icons)
                {
                    var entity = reelEngine.GetStickyIconEntity(iconIdx.Reel, iconIdx.Line);
                    if (entity != null)
                        entity.Set(idx, iconIdx.DrawableIndex);
                    else
                        entity = reelEngine.CreateStickyWildIconEntity(iconIdx.Reel, iconIdx.Line, iconIdx.DrawableIndex);

                    if (entity != null)
                        reelEngine.StartAnimation(entity);

                    _growing.PostStateMachineEvent("stop");
                    _growing.PostStateMachineEvent("play");
                }
            });
        }

        /// <summary>
        /// Stops all animations first. Each sticky wild moves to its static index (value +
        /// RespinStaticOffset), and the stopped icon under it shows RespinAnimId.
        /// </summary>
        public AbstractIntervalAction ApplyWilds(ReelEngine reelEngine)
        {
            return new FuncAction(() =>
            {
                reelEngine.StopAllAnimations();

                var idx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                var rdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                var ldx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);

                foreach (var stickyIcon in reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    var val = stickyIcon.Get<int>(idx);
                    var reel = stickyIcon.Get<int>(rdx);
                    var line = stickyIcon.Get<int>(ldx);

                    var stoped = reelEngine.GetStopedEntity(reel, line);

                    if (stoped != null)
                        stoped.Set(idx, _parameters.RespinAnimId);

                    stickyIcon.Set(idx, val+_parameters.RespinStaticOffset);
                }

                _growing.PostStateMachineEvent("stop");
            });
        }

        /// <summary>
        /// Runs at once, not as an action. Each stopped icon gets the sticky value minus the
        /// offset, which undoes ApplyWilds: wild 20 with offset 5 becomes 25, and the stopped icon
        /// then receives 20.
        /// </summary>
        public void ClearWilds(ReelEngine reelEngine)
        {
            var idx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var rdx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            var ldx = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);

            foreach (var stickyIcon in reelEngine.EntitiesEngine.GetStickyEntities().Array)
            {
                var val = stickyIcon.Get<int>(idx);

                var reel = stickyIcon.Get<int>(rdx);
                var line = stickyIcon.Get<int>(ldx);

                var stopped = reelEngine.GetStopedEntity(reel, line);

                if (stopped != null)
                    stopped.Set(idx, val - _parameters.RespinStaticOffset);

                stickyIcon.Unregister();
            }
        }
    }
}
