namespace ReelsEngine.BaseGame.SlotBehavior
{
    /// <summary>
    /// The kind of spin a behavior plays.
    /// </summary>
    public enum SlotBehaviorKind
    {
        RegularSpin,
        FreeSpin,
        ReSpin,
        AutoSpin,
        Scatter,
        Bonus
    }
}
