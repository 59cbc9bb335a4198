/*
 * After the base initialization, this scales the multiplier scene model's Y position to 12% of its
 * value and keeps X unchanged.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;

using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot71
{
    class JosefinaMultiplierComponent : SimpleMultiplierComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            _multiplierScene.Model.Position = new Vector2D(_multiplierScene.Model.Position.X,_multiplierScene.Model.Position.Y * 0.12f);
        }
    }
}
