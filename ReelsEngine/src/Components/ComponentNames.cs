/*
 * Holds shared FastString keys naming reel component values such as velocity, position, indices,
 * interpolators, animations and flags; being static readonly, each key is created once and reused
 * by every lookup by name.
 */
using Evtero;

namespace ReelsEngine.Components
{
    public class ComponentNames
    {
        /// <summary>
        /// Each string literal becomes a FastString through an implicit conversion when the class
        /// is first initialized.
        /// </summary>
        public static readonly FastString Velocity = "Velocity";
        public static readonly FastString Position = "Position";
        public static readonly FastString ReelIndex = "ReelIndex";
        public static readonly FastString LineIndex = "LineIndex";
        public static readonly FastString DrawableIndex = "DrawableIndex";
        public static readonly FastString FinalPosition = "FinalPosition";
        public static readonly FastString PositionInReel = "PositionInReel";
        public static readonly FastString RelocatedFlag = "RelocatedFlag";
        public static readonly FastString AccelerationInterpolate = "AccelerationInterpolate";
        public static readonly FastString BrakingInterpolate = "BrakingInterpolate";
		public static readonly FastString BrakingCalculationInfo = "BrakingCalculationInfo";
        public static readonly FastString BeforeStarting = "BeforeStarting";
        public static readonly FastString AfterBraking = "AfterBraking";
        public static readonly FastString ProcessAnimation = "ProcessAnimation";
        public static readonly FastString DrawAnimation = "DrawAnimation";
        public static readonly FastString EnumerationIndex = "EnumerationIndex";
        /// <summary>
        /// The field name ends in Flag, but the stored text is CalculationReady, and lookups
        /// through this field use that text.
        /// </summary>
        public static readonly FastString CalculationReadyFlag = "CalculationReady";
        public static readonly FastString Visible = "Visible";
        public static readonly FastString FinalEnumerationIndex = "FinalEnumerationIndex";
        public static readonly FastString MaxVelocity = "MaxVelocity";
        public static readonly FastString Cached = "Cached";
    }
}
