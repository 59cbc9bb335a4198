/*
 * Plays a one-off feature animation whenever a ShowRunningElephants message arrives. Load
 * subscribes the component to the machine's event aggregator and Unload unsubscribes it. Handle
 * builds a SlotFeatureHolder from the freeSpinsAnim scene and starts its show state at the icon
 * renderer's position. OnAnimDone unhooks and disposes that holder.
 */
namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86FreeSpinsAnimComponent : FeatureAnimComponent, Slots.Common.IListener<Slot86Events.ShowRunningElephants>
    {
        public override void Load(LoadContext context)
        {
            base.Load(context);

            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public void Handle(Slot86Events.ShowRunningElephants message)
        {
            _featureHolder = new SlotFeatureHolder("freeSpinsAnim/freeSpinsAnim.object", _scene, _contentManager, _sceneBuilder);
            _featureHolder.OnAnimDone += OnAnimDone;
            _featureHolder.Start(_iconRendererObject.Model.Position, "show");
        }

        protected override void OnAnimDone(Evtero.Scene.SceneObject holder)
        {
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= OnAnimDone;
                _featureHolder.Dispose();
                _featureHolder = null;
            }
        }
    }
}
