/*
 * Builds one anticipation activator per anticipation icon listed in the game config and hands the
 * list to the machine environment. For each icon and each reel column, it finds a video
 * anticipation container and a background anticipation container by formatted name. It adds both
 * to the tickable and pairs the two column arrays in a composite activator. Load must run before
 * ProcessEnvironment.
 */
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using Plugin.Common.NameConventions;

namespace Plugin.Common.Slot.Slot
{
    class AnticipatorsActivatorComponent : EnvironmentComponent
    {
        protected TickableObject _tickable;
        protected SceneObject _slotScene;
        protected int _slotColumns;
        protected int[] _anticipationIcons;

        public override void Load(LoadContext context)
        {
            _tickable = context.Tickable;
            _slotScene = context.Scene;
            _slotColumns = context.SlotParams.SlotColumns;
            _anticipationIcons = context.ReelsGame.GameConfig.AnticipationConfig.AnticipationIcons;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var activators = new List<IReelAnimationActivator>();

            // Activators keep config order. For example, 5 columns and 2 icons give 20 lookups, 20
            // tickable children and 2 activators. An empty icon list assigns an empty list.
            for (var i = 0; i < _anticipationIcons.Length; i++)
            {
                var anticipatorContainers = new SceneObject[_slotColumns];
                var sidewaysContainers = new SceneObject[_slotColumns];
                var icon = _anticipationIcons[i];

                for (var j = 0; j < _slotColumns; j++)
                {
                    // Each name is formatted with the column index first and the icon id second.
                    anticipatorContainers[j] = _slotScene.BFSearch<SceneObject>(string.Format(NameConvention.Slot.VideoAnticipationContainer, j, icon));
                    sidewaysContainers[j] = _slotScene.BFSearch<SceneObject>(string.Format(NameConvention.Slot.BgAnticipationContainer, j, icon));

                    // Adding the containers to the tickable is what lets them update each frame.
                    _tickable.AddChild(anticipatorContainers[j]);
                    _tickable.AddChild(sidewaysContainers[j]);
                }

                activators.Add(new CompositeReelAnimationActivator(
                    new AnticipatorActivator(anticipatorContainers), 
                    new AnticipatorActivator(sidewaysContainers)
                    ));
            }

            environment.AnticipatorActivator = activators;
        }
    }
}
