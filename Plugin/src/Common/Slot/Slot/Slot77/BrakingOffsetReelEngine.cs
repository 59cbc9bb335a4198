/*
 * Reel engine that replaces the base braking system with BrakingOffsetCalculationSystem, runs it
 * in the same update slot, and sets its offset to one less than the stacked-icon length.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

#region Using Directives

#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    internal class BrakingOffsetReelEngine : ReelEngine
    {
        private BrakingOffsetCalculationSystem _customBrakingOffsetCalculationSystem;

        public BrakingOffsetReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config,
            IIconEnumerator iconEnumerator, uint stackedIconsLenght)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            // The field is assigned only in CreateSystems, so this relies on the base constructor
            // having called it. For example, a stacked length of 3 gives offset 2.
            _customBrakingOffsetCalculationSystem.BrakingOffset = stackedIconsLenght - 1;
        }

        protected override void CreateSystems()
        {
            // changing system in base class
            base.CreateSystems();

            brakingCalculationSystem.Unregister();

            _customBrakingOffsetCalculationSystem = new BrakingOffsetCalculationSystem(engine, InternalConfig, IconEnumerator);
            _customBrakingOffsetCalculationSystem.UpdateOrder = brakingCalculationSystem.UpdateOrder;
            _customBrakingOffsetCalculationSystem.Register();
        }
    }
}
