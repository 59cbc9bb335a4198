/*
 * Base for a slot scene object that owns a reels game of type T. Initialization runs the scene
 * object's own setup once and then loads the scene through the subclass's LoadScene. Disposal also
 * disposes the reels game.
 */
using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot {
    public abstract class AbstractSlotGame<T> : SceneObject, IAbstractSlotGame where T : AbstractReelsGame {
        protected readonly T ReelsGame;
        protected readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        protected abstract Task LoadScene(CancellationToken cancellationToken);

        public abstract Preloader GetPreloader();

        public AbstractSlotGame(Game game, T reelsGame) : base(game)
		{
			ReelsGame = reelsGame;
		}

        /// <summary>
        /// Starts LoadScene with the class's own token and returns without waiting for it to
        /// finish. The IsInitialized check makes repeat calls do nothing.
        /// </summary>
        public override void Initialize() {
            if (!IsInitialized) {
                base.Initialize();

                LoadScene(CancellationTokenSource.Token);
            }
        }

		public async Task InitializeAsync(CancellationToken cancellationToken){
			if (!IsInitialized) {
				base.Initialize();

				await LoadScene (cancellationToken);
			}else{
                await Task.FromResult(Unit.Nothing);
			}
		}

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if (disposing) {
                ReelsGame.DisposeIfNotNull();
            }
        }
    }
}
