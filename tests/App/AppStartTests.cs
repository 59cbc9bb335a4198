using System;
using System.Threading.Tasks;
using Xunit;

namespace AppTests
{
    [Collection("App")]
    public class AppStartTests
    {
        private readonly AppFixture _app;

        public AppStartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TheLauncherStartsTheGameIntoThePreLobbyStage()
        {
            var entered = _app.PreLobbyEntered;
            Assert.Same(entered, await Task.WhenAny(entered, Task.Delay(TimeSpan.FromSeconds(30))));
        }
    }
}
