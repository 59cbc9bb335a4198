using System;
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// Holds one provider per pair of server reply type and reels response type; a game's factory
    /// registers its providers in its constructor.
    /// </summary>
    public class ProviderFactory
    {
        private readonly Dictionary<Tuple<Type, Type>, object> _providers = new Dictionary<Tuple<Type, Type>, object>();

        /// <summary>
        /// A later provider for the same pair replaces the earlier one.
        /// </summary>
        protected void Register<TIn, TOut>(IProvider<TIn, TOut> provider)
        {
            _providers[Tuple.Create(typeof(TIn), typeof(TOut))] = provider;
        }

        /// <summary>
        /// Null when no provider converts TIn into TOut.
        /// </summary>
        public IProvider<TIn, TOut> GetProvider<TIn, TOut>()
        {
            object provider;
            _providers.TryGetValue(Tuple.Create(typeof(TIn), typeof(TOut)), out provider);
            return provider as IProvider<TIn, TOut>;
        }
    }
}
