namespace BrivaRix.Common.Managers.SbrSale
{
    /// <summary>
    /// Status of the super bonus respin sale that ISbrView shows. Nothing in the tree names a
    /// status yet, so it holds none.
    /// </summary>
    public enum SbrStatus
    {
    }
}
