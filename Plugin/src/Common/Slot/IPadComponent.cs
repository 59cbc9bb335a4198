/*
 * Adjusts the slot scene's position and scale at load time.
 */
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot {
    public class IPadComponent : SlotComponent {
        private readonly Vector2D _offset;

        private readonly Vector2D _scale = new Vector2D(1,1);

        public IPadComponent(Vector2D offset) {
            _offset = offset;
        }

        public IPadComponent(Vector2D position, Vector2D scale)
        {
          _offset = position;
          _scale = scale;
        }
        
        public override void Load(LoadContext context) {
            base.Load(context);
            // The offset is added to the current position, while the scale replaces the old one.
            // The one-argument constructor leaves the scale at (1,1).
            context.Scene.Model.Position += _offset;
            context.Scene.Model.Scale = _scale;
        }
    }
}
