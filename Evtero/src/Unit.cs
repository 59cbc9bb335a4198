namespace Evtero
{
    /// <summary>
    /// A type with one value, for tasks and actions that carry no result.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Nothing = new Unit();
    }
}
