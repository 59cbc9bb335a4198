/*
 * Each property holds a SlotBehaviorDescription whose Kind SlotBehaviorFactory.CreateBehavior
 * turns into a SpinBehavior. They start null, so each kind in use must be assigned before the
 * factory reads it; otherwise CreateBehavior throws when it reads description.Kind.
 */
namespace ReelsEngine.BaseGame.SlotBehavior
{
    /// <summary>
    /// The behavior a game wants for each kind of spin.
    /// </summary>
    public class SlotBehaviorDescriptionProvider
    {
        public SlotBehaviorDescription RegularSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription FreeSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription ReSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription AutoSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription ScatterBehaviorDescription { get; set; }
        public SlotBehaviorDescription BonusBehaviorDescription { get; set; }
    }
}
