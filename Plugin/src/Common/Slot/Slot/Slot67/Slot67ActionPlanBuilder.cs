/*
 * Builds the action sequences that start and stop the Slot67 reels, using the spin actions from
 * Slot67ActionPlans in place of the base builder's while reusing the base class's engine, line
 * renderer and anticipation activators. The start plan stops anticipation animations, clears win
 * lines, loops the start-spin sound and then accelerates the reels. CheckAnticipationsBehavior
 * picks one of two stop plans. Each stop plan runs a Slot67 stop action and then fades the
 * start-spin sound, the same sound the start plan set looping. So the start plan is expected to
 * run before either stop plan, or the fade has nothing playing to stop.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.States;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Plugin.Common.Slot.ReelEngineExtentions;

namespace Plugin.Common.Slot.Slot.Slot67
{
    /// <summary>
    /// Builds spin start and stop sequences from the Slot67 spin actions instead of the base ones.
    /// </summary>
    public class Slot67ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Passes every dependency unchanged to the base builder and adds no state, so all fields
        /// used below belong to the base class.
        /// </summary>
        public Slot67ActionPlanBuilder(
            ReelEngine engine,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, 
            IWildEnumerator wildEnumerator
        ):
            base (engine,
            lineModel,
            lineRenderer,
            animationName,
            anticipatorActivator,
            wildActivator,
            featureActivator,
            wildIcons, 
            wildEnumerator)
        {
        }

        /// <summary>
        /// The speed vector has zero X and SpinSpeed as Y, so the reels move only along the
        /// vertical axis. The start delay, acceleration duration and the set of symbol reels are
        /// taken straight from the spin config on each call.
        /// </summary>
        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Anticipation animations and win lines are cleared before the looping spin sound and
            // reel acceleration start.
            return new SequenceAction(new AbstractIntervalAction[]
            {                
                BuildStopAnticipatorAnimations(anticipatorConfig),
                Line.ClearLines(lineRenderer),
                Sounds.PlayLooping(sounds.GetStartSpinSound()),

                Slot67ActionPlans.Spin.SpinStart(
                    engine, 
                    config.SpinStartDelay,                    
                    new Vector2D(0f, config.SpinSpeed),
                    config.AccelerationDuration,
                    config.SymbolReels)});
        }

        public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels,                                                  
                                                                          IAnticipationConfig anticipationConfig, 
                                                                          ISpinConfig spinConfig,
                                                                          IReelSoundModel sounds)
        {            
            // The choice is made per call from the spin config; both branches fade the start-spin
            // sound after the reels stop.
            if (!spinConfig.UseAnticipation)            
                return BuildStopRegularSpinPlan(viewReels, spinConfig, anticipationConfig, sounds);
            else            
                return BuildStopAnticipatedSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);            
        }

        /// <summary>
        /// Private and reached only through CheckAnticipationsBehavior when UseAnticipation is
        /// false. Even without anticipation it passes AnticipationIcons[0], so the anticipation
        /// config must list at least one icon or the indexing throws before any action is built.
        /// </summary>
        AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, 
                                                        ISpinConfig config,
                                                        IAnticipationConfig anticipationConfig,
                                                        IReelSoundModel sounds)
        {
            // The sound fade is placed after the stop action, so the loop keeps playing until the
            // last reel has stopped.
            return new SequenceAction(new List<AbstractIntervalAction>()
                {    
                    Slot67ActionPlans.Spin.RegularSpinStop(engine, 
                                                      config.SpinStopDelay,
                                                      config.SymbolReels,
                                                      viewReels,
                                                      anticipationConfig,
                                                      sounds,
                                                      anticipationConfig.AnticipationIcons[0]),
                    
                    Sounds.FadeStop(sounds.GetStartSpinSound()), 
                }, true); 
        }

        /// <summary>
        /// Public and overridable, so callers can reach it directly as well as through
        /// CheckAnticipationsBehavior. Unlike the regular stop, it hands the base class's
        /// anticipator activators to the Slot67 stop action together with both configs and the
        /// sound model.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, 
                                                                                   IAnticipationConfig config,
                                                                                   ISpinConfig spinConfig, 
                                                                                   IReelSoundModel sounds)
        {
            // Same shape as the regular stop plan: the stop action first, then the fade. Like that
            // plan, it reads AnticipationIcons[0], so an empty icon list throws here as well.
            return new SequenceAction(new List<AbstractIntervalAction>()
                {                                        
                    Slot67ActionPlans.Spin.AnticipationSpinStop
                                         (
                                            engine,
                                            viewReels,
                                            config,
                                            spinConfig,
                                            anticipatorActivator,
                                            sounds,
                                            config.AnticipationIcons[0]
                                         ),                     
                    Sounds.FadeStop(sounds.GetStartSpinSound())                    
                }, true);
        }
    }
}
