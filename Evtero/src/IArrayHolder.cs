namespace Evtero
{
    /// <summary>
    /// Gives its items as an array. A new array is made after a change, so an array being
    /// iterated is never changed under the loop.
    /// </summary>
    public interface IArrayHolder<T>
    {
        T[] Array { get; }
    }
}
