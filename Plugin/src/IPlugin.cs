using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.Navigation;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common.Plugin;
using Slots.Common.Authentication.SocialNetwork;

namespace Plugin
{
	/// <summary>
	/// Plugin behaviour description
	/// </summary>
	public interface IPlugin : INavigationBackSupport, IDisplayable
	{
		/// <summary>
		/// Gets scene root of plugin
		/// </summary>
		SceneObject Scene { get; }
		/// <summary>
		/// Gets scene root of loading screen
		/// </summary>
		SceneObject LoadingScene { get; }

		/// <summary>
		/// Unique plugin identifier
		/// </summary>
		int GameId { get; }
		/// <summary>
		/// Unique sub plugin identifier
		/// </summary>
		int SubGameId { get; }

		/// <summary>
		/// Invokes when plugin is closed
		/// </summary>
		event EventHandler<CloseRequestEventArgs> CloseRequest;
		/// <summary>
		/// Invokes when plugin points count changed
		/// </summary>
		event EventHandler<CountChangedEventArgs> PointsChanged;
		/// <summary>
		/// Invokes when plugin experience changed
		/// </summary>
		event EventHandler<CountChangedEventArgs> ExperienceChanged;
		/// <summary>
		/// Invokes when plugin experience multiplier changed
		/// </summary>
		event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;

		/// <summary>
		/// Creates plugin scene loading screen
		/// </summary>
		/// <param name="game">Game instance for scene</param>
		/// <param name="commonContentManager">Slot lobby common content manager</param>
		void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager);
		/// <summary>
		/// Destroys plugin scene loading screen
		/// </summary>
		void DestroyLoadingScreen();

		/// <summary>
		/// Asynchronous method for plugin creating
		/// </summary>
		/// <param name="game">Game for scene holder</param>
		/// <param name="commonContentManager">Slot lobby common content manager</param>
		/// <param name="contestSceneObject">Slot lobby main hierarchic scene object</param>
		/// <param name="pluginFeatures">Plugin feature</param>
		/// <param name="cancellationToken">Token for async operations cancellation</param>
		/// <param name="requestFacade">Request facade for plugin</param>
		/// <param name="socialService">Provides and checks social network authentication</param>
		/// <param name="eventAggregator">Slot lobby events management</param>
		Task CreateAsync(SlotsGame game, IContentManager commonContentManager, SceneObject contestSceneObject, PluginFeatures pluginFeatures, CancellationToken cancellationToken, IRequestFacade requestFacade, ISocialService socialService, IEventAggregator eventAggregator);

		/// <summary>
		/// Method for immediately plugin destroying
		/// </summary>
		void Destroy();
		/// <summary>
		/// Method for loading resources with asynchronous support
		/// </summary>
		/// <param name="cancellationToken">Token for async operations cancellation</param>
		void Load(CancellationToken cancellationToken);
		/// <summary>
		/// Method for unloading resource after plugin is closed or paused
		/// </summary>
		void Unload();

		/// <summary>
		/// Method invokes when plugin is going to be started to run its code
		/// </summary>
		void Start();
		/// <summary>
		/// Method stops plugin execution
		/// </summary>
		void Stop();
		/// <summary>
		/// Method switches plugin pause state
		/// </summary>
		/// <param name="pause"></param>
		void Pause(bool pause);

		/// <summary>
		/// Part of the contract, so every plugin has to implement it, even as an empty method.
		/// </summary>
		void ActivateCheat();
	}
}
