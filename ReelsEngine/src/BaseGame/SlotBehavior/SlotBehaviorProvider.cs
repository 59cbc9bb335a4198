namespace ReelsEngine.BaseGame.SlotBehavior
{
    /// <summary>
    /// The behavior of each kind of spin of a running game.
    /// </summary>
    public class SlotBehaviorProvider
    {
        public SpinBehavior RegularSpinBehavior { get; set; }
        public SpinBehavior FreeSpinBehavior { get; set; }
        public SpinBehavior ReSpinBehavior { get; set; }
        public SpinBehavior AutoSpinBehavior { get; set; }
        public SpinBehavior ScatterBehavior { get; set; }
        public SpinBehavior BonusBehavior { get; set; }
    }
}
