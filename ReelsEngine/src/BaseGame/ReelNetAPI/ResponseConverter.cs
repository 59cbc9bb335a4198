namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// Converts server replies into reels responses with the providers of its factory; the factory
    /// must hold a provider for each pair converted.
    /// </summary>
    public class ResponseConverter
    {
        private readonly ProviderFactory _factory;

        public ResponseConverter(ProviderFactory factory)
        {
            _factory = factory;
        }

        public TOut Convert<TIn, TOut>(TIn obj)
        {
            return _factory.GetProvider<TIn, TOut>().ConvertObject(obj);
        }
    }
}
