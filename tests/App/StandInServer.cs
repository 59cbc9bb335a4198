using System;
using System.IO;
using System.Threading.Tasks;
using BrivaRix.Common;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The game server stand-in, started for one test where the app's dynamic config points, and the
    /// started app's anonymous login to it (a new player for each guid).
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public readonly GameServer.Server Server;

        public StandInServer()
            : this(TextWriter.Null)
        {
        }

        public StandInServer(TextWriter log)
        {
            Server = new GameServer.Server(log, new Random(7));
            Server.Start(new Uri(Static.Get<IUriResolver>().BasePath).Port);
        }

        public Task<LoginFlowResult> TryLogIn(string guid)
        {
            Static.Get<UserSettings>().AuthenticationGuid = guid;
            return Static.Get<AuthenticationFlowFacade>().LoginWithAsync(CredentialType.Anonymous);
        }

        public async Task<GameSession> LogIn(string guid)
        {
            Assert.IsType<SuccessfullLoginResult>(await TryLogIn(guid));
            // The login's events are posted to the game thread; they have run once this has.
            await Static.Get<Dispatch>().ToGameThreadAsync(() => { });
            return Static.Get<GameSession>();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
