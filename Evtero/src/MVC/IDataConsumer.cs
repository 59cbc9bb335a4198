namespace Evtero.MVC
{
    /// <summary>
    /// The side a cached layer feeds: it says which cells still want data and hears when the
    /// cache is ready.
    /// </summary>
    public interface IDataConsumer
    {
        bool NeedData(Index index);

        void Ready();
    }
}
