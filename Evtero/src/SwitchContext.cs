/*
 * Resolves a SynchronizationContext from a game, a thread environment or a context itself, and
 * makes any SynchronizationContext awaitable through an extension GetAwaiter, so callers can write
 * await SwitchContext.To(source).
 */
namespace Evtero {
    using System.Threading;
    using System.Runtime.CompilerServices;

    public static class SwitchContext {
        public static SynchronizationContext To(Game game) {
            // A game resolves through its platform's game-thread environment.
            return game.Platform.GameThreadEnvironment.SynchronizationContext;
        }

        public static SynchronizationContext To(IThreadEnvironment environment) {
            return environment.SynchronizationContext;
        }

        /// <summary>
        /// Pass-through overload, so contexts use the same call as games and environments.
        /// </summary>
        public static SynchronizationContext To(SynchronizationContext context) {
            return context;
        }

        public static SwitchAwaiter GetAwaiter(this SynchronizationContext context) {
            return new SwitchAwaiter(context);
        }
    }
}
