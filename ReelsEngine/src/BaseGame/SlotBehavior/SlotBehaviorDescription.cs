namespace ReelsEngine.BaseGame.SlotBehavior
{
    /// <summary>
    /// Describes the behavior a game wants for a kind of spin. Wilds are played by the action plan
    /// builder's wild activator, expanding or not as the game's activator does.
    /// </summary>
    public class SlotBehaviorDescription
    {
        public static readonly SlotBehaviorDescription RegularSpinExpandingWild = new SlotBehaviorDescription(SlotBehaviorKind.RegularSpin);
        public static readonly SlotBehaviorDescription FreeSpinExpandingWild = new SlotBehaviorDescription(SlotBehaviorKind.FreeSpin);
        public static readonly SlotBehaviorDescription ReSpinNormalWild = new SlotBehaviorDescription(SlotBehaviorKind.ReSpin);
        public static readonly SlotBehaviorDescription AutoSpinExpandingWild = new SlotBehaviorDescription(SlotBehaviorKind.AutoSpin);
        public static readonly SlotBehaviorDescription Scatter = new SlotBehaviorDescription(SlotBehaviorKind.Scatter);
        public static readonly SlotBehaviorDescription Bonus = new SlotBehaviorDescription(SlotBehaviorKind.Bonus);

        public SlotBehaviorDescription(SlotBehaviorKind kind)
        {
            Kind = kind;
        }

        public SlotBehaviorKind Kind { get; private set; }
    }
}
