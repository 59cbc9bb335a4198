namespace ReelsEngine.Systems
{
    /// <summary>
    /// An icon enumerator that needs the reel engine's placement system; the reel engines that use
    /// such enumerators hand it over once the system exists.
    /// </summary>
    public interface ISymbolPlacementSystemAware
    {
        SymbolPlacementSystem SymbolPlacementSystem { set; }
    }
}
