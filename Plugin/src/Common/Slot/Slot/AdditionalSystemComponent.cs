/*
 * Registers a lazily created AbstractSystem when the slot component initializes.
 */
using System;
using Evtero.Content;
using Evtero.Entities;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot
{
    class AdditionalSystemComponent : SlotComponent
    {
        private Lazy<AbstractSystem> system;

        public AdditionalSystemComponent(Lazy<AbstractSystem> system)
        {
            this.system = system;
        }

        /// <summary>
        /// Reading Value builds the system on first access, so construction happens here and not in
        /// the constructor.
        /// </summary>
        public override void Initialize()
        {
            system.Value.Register();
        }
    }
}
