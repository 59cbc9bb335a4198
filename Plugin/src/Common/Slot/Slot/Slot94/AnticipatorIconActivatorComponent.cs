/*
 * Hooks the icon anticipation into a machine environment and prepares that icon's actions.
 * ProcessEnvironment must run before Initialize: it stores the environment that Initialize reads,
 * and it appends an AnticipateIconActivator for "anticipation" to the first anticipator activator
 * when that activator is composite. Initialize then rebuilds the icon's named actions.
 */
using System.Linq;
using Evtero;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot94
{
    using Evtero.Scene;

    internal class AnticipatorIconActivatorComponent : EnvironmentComponent
    {
        private const string ANTICIPATION_PATTERN = "anticipation";    
        private const string ANIM_PATTERN = "anim";
        private const string REPEATED_PATTERN = "repeated";
        private readonly int _iconIndex;
        private GameEnvironment _environment;

        public AnticipatorIconActivatorComponent(int iconIndex)
        {
            _iconIndex = iconIndex;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _environment = environment;
            // First throws if AnticipatorActivator is empty; if the first activator is not
            // composite, no activator is added.
            var compositeActivator = environment.AnticipatorActivator.First() as CompositeReelAnimationActivator;
            if (compositeActivator != null)
            {
                var acticator = new AnticipateIconActivator(_iconIndex, environment, ANTICIPATION_PATTERN);
                compositeActivator.WrapedActivators.Add(acticator);
            }
        }

        public override void Initialize()
        {
            // The icon is looked up on reel 0 only.
            var icon = _environment.IconModel.Icon(_iconIndex, true, 0);
            // The win-line animation is stored under the empty name, and a looping copy of it is
            // stored under "repeated".
            CollectWinLineActions(icon, string.Empty);
            CollectScatterActions(icon, ANTICIPATION_PATTERN);
        }

        private void CollectWinLineActions(SceneObject icon, FastString animationName)
        {
            var animation = icon.CollectParallelAction(ANIM_PATTERN);
            // Removing before adding makes each name map to the freshly collected action rather
            // than to an older entry.
            icon.Actions.Remove(animationName);
            icon.Actions.Add(animationName, animation);
            icon.Actions.Remove(REPEATED_PATTERN);
            icon.Actions.Add(REPEATED_PATTERN, new Evtero.Actions.RepeatAction(animation));
        }

        private void CollectScatterActions(SceneObject icon, FastString antisipationName)
        {
            var action = icon.CollectParallelAction(antisipationName);
            icon.Actions.Remove(antisipationName);
            icon.Actions.Add(antisipationName, action);
        }
    }
}
