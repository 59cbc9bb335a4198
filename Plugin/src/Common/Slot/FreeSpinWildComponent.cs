/*
 * Shows a feature animation when a spin lands wild symbols at the same position in every reel
 * list. Load builds the feature scene, and Initialize attaches it and subscribes to game-logic
 * states. The spin-stopping transition then checks the result for the wild and plays the animation
 * with acceleration and deceleration messages around it. Later transitions stop it.
 */
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.Slot;
using ReelsEngine;

namespace Plugin.Common.Slot {
    class FreeSpinWildComponent: SlotComponent {
        private SceneObject feature;
        private SceneObject bg_wild;
        /// <summary>
        /// Symbol id treated as wild when no other is passed to the constructor.
        /// </summary>
        private const int DEFAULT_WILD_ID = 2;
        private int wildId;
        private LoadContext loadContext;
        private IReelAnimationActivator featureActivator;
        
        public FreeSpinWildComponent(int wild = DEFAULT_WILD_ID) {
            this.wildId = wild;
        }

        public override void Load(LoadContext context) {
            loadContext = context;
            var res = context.ContentManager.Load<SceneResource>("slot/feature.object");

            feature = context.SceneBuilder.BuildSceneObject<SceneObject>("root", res);
            bg_wild = feature.FindById<SceneObject>("bg_wild");
            featureActivator = new FeatureActivator(feature);
        }

        public override void Initialize() {
			// Uses the loadContext kept by Load, so Load must run first. The feature goes under a
			// node with id feature_holder if the breadth-first search finds one, otherwise under
			// the scene root.
			var parent = loadContext.Scene.BFSearch<SceneObject> ("feature_holder") ?? loadContext.Scene;
            parent.AddChild(feature);
            CreateAnimation();
        }

        public override void Unload(LoadContext context) {
            loadContext = null;
            featureActivator = null;
            feature = null;
            bg_wild = null;
        }
        
        private void CreateAnimation() {
            // Entering end-free-spin, free-spin or make-request stops the feature animation.
            loadContext.ReelsGame.GameLogic.EndFreeSpin.Entered += () => featureActivator.Stop();
            loadContext.ReelsGame.GameLogic.FreeSpin.Entered += () => featureActivator.Stop();
            loadContext.ReelsGame.GameLogic.MakeRequest.Entered += () => featureActivator.Stop();

            loadContext.ReelsGame.GameLogic.NextProcessToFreeSpin.Triggered += e => {
                    bg_wild.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            };

            loadContext.ReelsGame.GameLogic.MakeRequestToStoppingNextProcess.Animation =
                new LazyAction(() => {
                    var index = GetWildIndex(loadContext.ResponseWrapper.SpinResult.viewReels);
                    if (index > -1) {
                        var action =
                            new EmptyAction().WithDuration(
                                featureActivator.AnimationDuration(index, index, -1, index));

                        action.Beginning += () => {
                            MachineEnvironment.EventAggregator.SendMessageAsync<Accelerate>();

                            if (bg_wild != null && bg_wild.StateMachine != null) {
                                bg_wild.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
                            }

                            featureActivator.Start(index, index, -1, index);
                                
                        };
                        // Once the timed intro ends, the activator restarts in its cycle
                        // animation, which runs until a later state stops it.
                        action.Done += () => {
                            MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
                            featureActivator.Start(index, index, -1, FeatureActivator.CycleAnimation);
                        };
                        return action;
                    }
                    // With no full wild position, a plain EmptyAction is returned and no feature
                    // animation runs.
                    return new EmptyAction();
                });
        }
        
        /// <summary>
        /// Returns the first index i at which every inner list holds wildId, or -1. For example,
        /// [[1,2,3],[4,2,5]] with wildId 2 gives 1.
        /// </summary>
        private int GetWildIndex(System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels) {
            for (var i = 0; i < viewReels.First().Count; ++i) {
                if (viewReels.All(x => x[i] == wildId)) {
                    return i;
                }
            }

            return -1;
        }
    }
}
