/*
 * Abstract game base that keeps the config given at construction and, when CreateGame runs, stores
 * the environment before asking the subclass to build its logic.
 */
using System;
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame
{
    public abstract class AbstractReelsGame : IDisposable
    {
        public GameEnvironment GameEnvironment { get; set; }
        public IGameConfig GameConfig { get; private set; }

        protected abstract void CreateGameLogic();

        public AbstractReelsGame(IGameConfig gameConfig)
        {
            GameConfig = gameConfig;
        }

        protected virtual void CreateGame(GameEnvironment environment)
        {
            GameEnvironment = environment;
            // Runs after the environment is assigned, so CreateGameLogic can read it.
            CreateGameLogic();
        }

        #region Disposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty hook for subclasses; the public Dispose always passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
