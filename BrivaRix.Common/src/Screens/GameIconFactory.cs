/*
 * Builds clickable game icon buttons from two loaded scene resources, regular and big, keyed by
 * the number parsed from each object's "Id" property. It decorates them with overlays such as new,
 * maintenance, featured, coming soon, premium, lock, jackpot, download and a progress bar, through
 * one of two overlay factories picked by icon size. Each registered icon is filed under its game
 * sub-type id. A per-id downloading state lets download events update every existing icon and lets
 * icons made later start with matching overlays. Listener handlers take machine download and
 * purchase events and mostly post the work to the game thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Machines;

namespace BrivaRix.Common.Screens
{
	public class GameIconFactory : IGameIconFactory, IListener<MachineDownloadStartEvent>, IListener<MachineDownloadProgressEvent>, IListener<MachineDownloadFinishEvent>, IListener<MachineDownloadResetEvent>, IListener<MachineDownloadShowIconEvent>, IListener<MachineDownloadHideIconEvent>, IListener<MachinePurchasedEvent>
	{
		#region Private data

		/// <summary>
		/// A registered icon plus how it was made; ForceLocked and IsBigIcon decide which overlay
		/// factory and which lock rules apply whenever its overlays are changed.
		/// </summary>
		class IconWithLocation
		{
			public SceneObject Icon;
			public GameIconLocation Location;
			public bool ForceLocked;
			public bool IsBigIcon;
		}

		/// <summary>
		/// Container is the loading overlay, which is disposed when the download finishes; Bar is
		/// the child inside it that progress updates move.
		/// </summary>
		class ProgressBarEntity
		{
			public SceneObject Container { get; private set; }
			public SceneObject Bar { get; private set; }

			public ProgressBarEntity(SceneObject container, SceneObject bar)
			{
				Container = container;
				Bar = bar;
			}
		}

		/// <summary>
		/// One per game sub-type: Downloading is set by StartDownloading and cleared by
		/// FinishDownloading, ShowIcon tracks the download-icon overlay, and Progress keeps the
		/// last value given to SetProgress.
		/// </summary>
		class DownloadingState
		{
			public bool Downloading;
			public bool ShowIcon;
			public float Progress;
			public List<ProgressBarEntity> ProgressBars;
		}

		private readonly IMachineManager _machineManager;
		private readonly PluginsManager _pluginsManager;
		
		/// <summary>
		/// Forward map from id to its registered icons, with the reverse map below that DestroyIcon
		/// uses to find an icon's id.
		/// </summary>
		private readonly Dictionary<int, List<IconWithLocation>> _iconsMap;
		private readonly Dictionary<SceneObject, int> _iconsGameSubTypeIdMap;
		private readonly Dictionary<int, DownloadingState> _downloadingStates;

		private readonly SceneResource _iconsSceneResource;
		private readonly SceneResource _iconsBigSceneResource;
		/// <summary>
		/// Template objects by parsed game id; GetMachineIcon tries the big map first when a big
		/// icon is asked for.
		/// </summary>
		private readonly Dictionary<int, SceneObjectResource> _iconResources;
		private readonly Dictionary<int, SceneObjectResource> _iconBigResources;
		private readonly SceneObjectResource _comingSoonIconResource;
		
		private readonly SceneBuilder _sceneBuilder;
		private readonly SoundManager _soundManager;
		
		private readonly GameIconOverlayFactory _overlayRegularFactory;
		private readonly GameIconOverlayFactory _overlayBigFactory;

		private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
		#endregion

		#region Constants

		private const string LEVEL_TEXT_OBJECT_NAME = "LevelText";
		private const string JACKPOT_NUM_OBJECT_NAME = "JackpotNum";
		private const string COMING_SOON_OBJECT_NAME = "ComingSoon";
		private const string STOP_STATE_NAME = "stop";
		private const string START_STATE_NAME = "start";

		#endregion

		#region Construction & Destruction

		public GameIconFactory(IContentManager contentManager, IMachineManager machineManager, PluginsManager pluginsManager, SoundManager soundManager, FeaturesChecker.FeaturesChecker featuresChecker, Game game)
		{
			_sceneBuilder = new SceneBuilder(game, contentManager);
			_machineManager = machineManager;
			_pluginsManager = pluginsManager;
			_soundManager = soundManager;

			_featuresChecker = featuresChecker;

			_iconsMap = new Dictionary<int, List<IconWithLocation>>();
			_iconsGameSubTypeIdMap = new Dictionary<SceneObject, int>();
			_downloadingStates = new Dictionary<int, DownloadingState>();

			_iconsSceneResource = contentManager.Load<SceneResource>("sceneAllIcons.object");
			_iconsBigSceneResource = contentManager.Load<SceneResource>("sceneAllBigIcons.object");
			_iconResources = new Dictionary<int, SceneObjectResource>();
			_iconBigResources = new Dictionary<int, SceneObjectResource>();
			// Both dictionaries are filled in place from their matching scene resource.
			CreateIconResources(ref _iconResources, ref _iconsSceneResource);
			CreateIconResources(ref _iconBigResources, ref _iconsBigSceneResource);
			// The coming-soon template comes from the regular resource and is also used for big
			// coming-soon icons.
			_comingSoonIconResource = _iconsSceneResource.Find(COMING_SOON_OBJECT_NAME);

			_overlayRegularFactory = new GameIconOverlayFactory(contentManager, _sceneBuilder, GameIconOverlayFactory.OverlayTemplate.Normal);
			_overlayBigFactory = new GameIconOverlayFactory(contentManager, _sceneBuilder, GameIconOverlayFactory.OverlayTemplate.Big);
		}

		private void CreateIconResources(ref Dictionary<int, SceneObjectResource> iconResources, ref SceneResource iconsSceneResource)
		{
			// Example: an Id of "Game42" gives 42; the match is not anchored, so any text
			// containing Game plus digits matches; a later object with the same number replaces an
			// earlier one, and objects without an Id property are skipped.
			Regex regexPattern = new Regex(@"Game(\d+)");

			foreach(SceneObjectResource iconResource in iconsSceneResource.Objects.Values) {
				object idPointer;
				if(iconResource.Properties != null &&
					iconResource.Properties.TryGetValue("Id", out idPointer)) {
					Match m = regexPattern.Match((string)idPointer);
					if(m.Success) {
						int id = int.Parse(m.Groups[1].Value);
						iconResources[id] = iconResource;
					}
				}
			}
		}

		#endregion

		#region IGameIconFactory implementation

		/// <summary>
		/// Swaps the download-icon overlay for a loading overlay and starts the bar at the
		/// manager's current progress, or 0 when there is no manager. It then registers the bar so
		/// SetProgress and FinishDownloading can reach it.
		/// </summary>
		private void CreateProgressBar(DownloadingState state, int gameSubTypeId, SceneObject icon, bool bigIcon = false) {
			var progressBarContainer = AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Loading, bigIcon);
			RemoveOverlayFromIcon(icon, GameIconOverlayFactory.Overlay.DownloadIcon, bigIcon);

			var progressBar = progressBarContainer.FindById<SceneObject>(GameIconOverlayFactory.ProgressBarId);

			if(_machineManager != null) {
				GameIconOverlayFactory.SetProgress(progressBar, _machineManager.GetProgress(gameSubTypeId));
			}else {
				GameIconOverlayFactory.SetProgress(progressBar, 0);
			}

			state.ProgressBars.Add(new ProgressBarEntity(progressBarContainer, progressBar));
		}

		/// <summary>
		/// Creates an empty list on first use, so callers never get null; any query for an id
		/// leaves an entry behind.
		/// </summary>
		private List<IconWithLocation> GetIcons(int gameSubTypeId) {
			List<IconWithLocation> icons;
			if(!_iconsMap.TryGetValue(gameSubTypeId, out icons)) {
				icons = new List<IconWithLocation>();
				_iconsMap[gameSubTypeId] = icons;
			}

			return icons;
		}

		/// <summary>
		/// Like GetIcons, this creates the state on first use, with an empty progress bar list
		/// ready to add to.
		/// </summary>
		private DownloadingState GetDownloadingState(int gameSubTypeId) {
			DownloadingState state;
			
			if(!_downloadingStates.TryGetValue(gameSubTypeId, out state)) {
				state = new DownloadingState() {
					ProgressBars = new List<ProgressBarEntity>()
				};

				_downloadingStates[gameSubTypeId] = state;
			}

			return state;
		}

		public void StartDownloading(int[] gameSubTypeIds)
		{
			for (int i = 0; i < gameSubTypeIds.Length; ++i) {
				StartDownloading(gameSubTypeIds[i]);
			}
		}

		/// <summary>
		/// Starting twice does nothing the second time. Locked plugins are still marked as
		/// downloading but get no bars; CreateIcon and UpdateIconOverlay check the lock again
		/// later.
		/// </summary>
		public void StartDownloading(int gameSubTypeId)
		{
			DownloadingState state = GetDownloadingState(gameSubTypeId);

			if(state.Downloading) {
				return;
			}

			state.Downloading = true;

			// Ignore progress for plugins that the user does not have
			if(_pluginsManager.IsLocked(gameSubTypeId)) {
				return;
			}

			foreach(var pair in GetIcons(gameSubTypeId)) {
				CreateProgressBar(state, gameSubTypeId, pair.Icon, pair.IsBigIcon);
			}
		}

		public void FinishDownloading(int[] gameSubTypeIds)
		{
			for (int i = 0; i < gameSubTypeIds.Length; ++i) {
				FinishDownloading(gameSubTypeIds[i]);
			}
		}
		
		public void FinishDownloading(int gameSubTypeId)
		{
			DownloadingState state = GetDownloadingState(gameSubTypeId);

			if(!state.Downloading) {
				return;
			}

			state.Downloading = false;
			
			// Only containers still attached to a parent are removed and disposed; the list is
			// cleared in either case.
			foreach(var progressBar in state.ProgressBars) {
				if(progressBar.Container.SceneParent != null) {
					progressBar.Container.SceneParent.RemoveChild(progressBar.Container, ComponentRemoveMode.Dispose);
				}
			}
			state.ProgressBars.Clear();
		}

		private void AddDownloadIconOverlay(int[] gameSubTypeIds)
		{
			for (int i = 0; i < gameSubTypeIds.Length; ++i) {
				AddDownloadIconOverlay(gameSubTypeIds[i]);
			}
		}

		private void AddDownloadIconOverlay(int gameSubTypeId)
		{
			DownloadingState state = GetDownloadingState(gameSubTypeId);

			// The download icon is not added while a download runs or bars exist, and is not added
			// twice.
			if(state.ShowIcon || state.Downloading || state.ProgressBars.Any()) {
				return;
			}

			state.ShowIcon = true;

			foreach(var pair in GetIcons(gameSubTypeId)) {
				// Force-locked icons never get the download overlay, matching the check when it is
				// removed.
				if(!pair.ForceLocked) {
					AddOverlayToIcon(pair.Icon, GameIconOverlayFactory.Overlay.DownloadIcon, pair.IsBigIcon);
				}
			}
		}

		private void RemoveDownloadIconOverlay(int[] gameSubTypeIds)
		{
			for (int i = 0; i < gameSubTypeIds.Length; ++i) {
				RemoveDownloadIconOverlay(gameSubTypeIds[i]);
			}
		}
		
		private void RemoveDownloadIconOverlay(int gameSubTypeId)
		{
			DownloadingState state = GetDownloadingState(gameSubTypeId);
			
			if(!state.ShowIcon) {
				return;
			}
			
			state.ShowIcon = false;
			
			foreach(var pair in GetIcons(gameSubTypeId)) {
				if(!pair.ForceLocked) {
					RemoveOverlayFromIcon(pair.Icon, GameIconOverlayFactory.Overlay.DownloadIcon, pair.IsBigIcon);
				}
			}
		}

		/// <summary>
		/// Updates every registered bar for this id; ids with no bars only store the value.
		/// </summary>
		public void SetProgress(int gameSubTypeId, float progress)
		{
			DownloadingState state = GetDownloadingState(gameSubTypeId);

			state.Progress = progress;
			foreach(var progressBar in state.ProgressBars) {
				GameIconOverlayFactory.SetProgress(progressBar.Bar, progress);
			}
			
		}

		private Button CreateIcon(SceneObjectResource resource, SceneResource iconsSceneResource)
		{
			var iconButton = _sceneBuilder.BuildSceneObject<Button>(resource, iconsSceneResource);
			
			// Revert to default position and origin values
			iconButton.Model.Position = Vector2D.Zero;
			iconButton.Model.Origin = Vector2D.Zero;

			return iconButton;
		}

		/// <summary>
		/// Coming-soon icons are not registered, so download, jackpot and refresh calls never reach
		/// them, and their click passes null game info.
		/// </summary>
		public Button CreateComingSoonIcon(bool bigIcon = false)
		{
			Button iconButton;
			if(bigIcon) {
				iconButton = CreateIcon(_comingSoonIconResource, _iconsBigSceneResource);
			}else {
				iconButton = CreateIcon(_comingSoonIconResource, _iconsSceneResource);
			}
			
			AddOverlayToIcon (iconButton, GameIconOverlayFactory.Overlay.Comingsoon);
			RemoveOverlayFromIcon(iconButton, GameIconOverlayFactory.Overlay.DownloadIcon);
			iconButton.Clicked += delegate
			{
				OnGameClicked (iconButton, null, GameIconLocation.Page);
			};

			return iconButton;
		}

		public void AddJackpotIconOverlay(int gameSubTypeId) {
			foreach(var pair in GetIcons(gameSubTypeId)) {
				// Looks for the overlay child by the enum name and skips icons that already have
				// it, so repeated calls add no duplicates.
				var jackpotObject = pair.Icon.FindById(GameIconOverlayFactory.Overlay.Jackpot.ToString());
				if(jackpotObject != null) {
					continue;
				}

				AddOverlayToIcon(pair.Icon, GameIconOverlayFactory.Overlay.Jackpot, pair.IsBigIcon);
			}
		}

		public void RemoveJackpotIconOverlay(int gameSubTypeId) {
			foreach(var pair in GetIcons(gameSubTypeId)) {
				RemoveOverlayFromIcon(pair.Icon, GameIconOverlayFactory.Overlay.Jackpot, pair.IsBigIcon);
			}
		}

		public void UpdateJackpotIconOverlay(int gameSubTypeId, string poolString)
		{
			foreach(var pair in GetIcons(gameSubTypeId)) {
				var labelObject = pair.Icon.FindById<TextSceneObject>(JACKPOT_NUM_OBJECT_NAME);
				if(labelObject != null) {
					labelObject.Text = poolString;
				}
			}
		}

		/// <summary>
		/// Rebuilds each icon's overlays from scratch, then adds back progress bars and the
		/// download icon from the stored downloading state. If the game info is missing, the method
		/// returns at once, leaving the current and remaining icons with no overlays.
		/// </summary>
		public void UpdateIconOverlay(int gameSubTypeId)
		{
			foreach(var pair in GetIcons(gameSubTypeId)) {
				RemoveAllOverlays(pair.Icon, pair.IsBigIcon);

				GameSubType gameInfo = _pluginsManager.GetGameInfo(gameSubTypeId);
				if(gameInfo == null) {
					return;
				}
				AddIconOverlays(pair.Icon, gameInfo, false, pair.IsBigIcon);

				DownloadingState state = GetDownloadingState(gameSubTypeId);

				if (state.Downloading && !_pluginsManager.IsLocked(gameSubTypeId))
				{
					RemoveOverlayFromIcon(pair.Icon, GameIconOverlayFactory.Overlay.DownloadIcon, pair.IsBigIcon);
					CreateProgressBar(state, gameSubTypeId, pair.Icon, pair.IsBigIcon);
				}

				if(state.ShowIcon && !_pluginsManager.IsLocked(gameSubTypeId)) {
					AddDownloadIcon(pair.Icon, pair.IsBigIcon);
				}
			}
		}

		private void RemoveAllOverlays(SceneObject icon, bool isBig = false) {
			foreach (var o in Enum.GetValues(typeof(GameIconOverlayFactory.Overlay))) {
				RemoveOverlayFromIcon(icon, (GameIconOverlayFactory.Overlay)o, isBig);
			}
		}
		
		public void AddDownloadIcon(SceneObject icon, bool bigIcon = false)
		{
			AddOverlayToIcon (icon, GameIconOverlayFactory.Overlay.DownloadIcon, bigIcon);
		}

		public void RemoveDownloadIcon(SceneObject icon)
		{
			RemoveOverlayFromIcon (icon, GameIconOverlayFactory.Overlay.DownloadIcon);
		}

		/// <summary>
		/// A big request falls back to the regular template, built against the regular resource,
		/// when no big template exists; null means the id has no template at all.
		/// </summary>
		public Button GetMachineIcon(int gameSubTypeId, bool bigIcon = false) {
			SceneObjectResource resource = null;
			if(bigIcon) {
				_iconBigResources.TryGetValue(gameSubTypeId, out resource);
			}
			if(resource != null) {
				return CreateIcon(resource, _iconsBigSceneResource);
			}

			_iconResources.TryGetValue(gameSubTypeId, out resource);
			if(resource != null) {
				return CreateIcon(resource, _iconsSceneResource);
			}

			return null;
		}

		/// <summary>
		/// Returns null, and registers nothing, when there is no template or no game info.
		/// Otherwise it adds static overlays, then download overlays from the current state, and
		/// files the icon under its id. With addOverlays false, none of these overlays are added.
		/// </summary>
		public Button CreateIcon(int gameSubTypeId, GameIconLocation gameIconLocation, bool forceLocked, bool addOverlays = true, bool bigIcon = false)
		{
			var iconButton = GetMachineIcon(gameSubTypeId, bigIcon);
			if(iconButton == null) {
				return null;
			}

			// Get gameSubType
			GameSubType gameInfo = _pluginsManager.GetGameInfo(gameSubTypeId);
			if(gameInfo == null) {
				return null;
			}

			if(addOverlays) {
				AddIconOverlays(iconButton, gameInfo, forceLocked, bigIcon);
			}

			iconButton.Clicked += delegate {
				OnGameClicked(iconButton, gameInfo, gameIconLocation);
			};
			
			DownloadingState state = GetDownloadingState(gameSubTypeId);

			if (addOverlays && state.Downloading && !_pluginsManager.IsLocked(gameSubTypeId))
			{
				CreateProgressBar(state, gameSubTypeId, iconButton, bigIcon);
			}

			if(addOverlays &&  state.ShowIcon && !_pluginsManager.IsLocked(gameSubTypeId) ) {
				AddDownloadIcon(iconButton, bigIcon);
			}

			var icons = GetIcons(gameSubTypeId);
			_iconsGameSubTypeIdMap[iconButton] = gameSubTypeId;
			icons.Add(new IconWithLocation() { Icon = iconButton, Location = gameIconLocation, ForceLocked = forceLocked, IsBigIcon = bigIcon });

			return iconButton;
		}

		/// <summary>
		/// Icons this factory did not register are ignored. The progress bar at the same index as
		/// the icon is dropped, which relies on bars having been added in the same order as icons.
		/// </summary>
		public void DestroyIcon(SceneObject icon) {
			int gameSubTypeId;
			if(!_iconsGameSubTypeIdMap.TryGetValue(icon, out gameSubTypeId)) {
				return;
			}
			_iconsGameSubTypeIdMap.Remove(icon);
			var icons = GetIcons(gameSubTypeId);
			IconWithLocation iconWithLocation = icons.Find( (i) => i.Icon == icon);
			int iconWithLocationIndex = icons.IndexOf(iconWithLocation);
			icons.RemoveAt(iconWithLocationIndex);

			var state = GetDownloadingState(gameSubTypeId);
			if(iconWithLocationIndex < state.ProgressBars.Count) {
				state.ProgressBars.RemoveAt(iconWithLocationIndex);
			}

			icon.Dispose();
		}

		/// <summary>
		/// Big icons replay the lock overlay's state machine by posting stop and then start;
		/// regular icons hand the job to the regular overlay factory.
		/// </summary>
		public void ShowLockedAnimation(Button pressedIcon, GameSubType gameInfo) {
			IconWithLocation icon = GetIcons(gameInfo.gameSubTypeId).FirstOrDefault(i => i.Icon == pressedIcon);
			if(icon == null) {
				return;
			}
			if(icon.IsBigIcon) {
				var lockObject = icon.Icon.FindById<SceneObject>(GameIconOverlayFactory.Overlay.Lock.ToString());
				if(lockObject != null) {
					lockObject.PostStateMachineEvent(STOP_STATE_NAME);
					lockObject.PostStateMachineEvent(START_STATE_NAME);
				}
			} else {
				_overlayRegularFactory.ShowLockedAnimation(icon.Icon as Button, gameInfo);
			}
		}

		public void HideLockedAnimation() {
			_overlayBigFactory.HideLockedAnimation();
			_overlayRegularFactory.HideLockedAnimation();
		}

		#endregion

		#region Private helpers
		
		/// <summary>
		/// Example rules: an upcoming game turns golden, gets coming soon, loses the download icon
		/// and gets neither featured nor lock. A locked game ready to be bought with money while
		/// PayToUnlockMachine is on gets PayToUnlock as well as Premium. Any other locked game gets
		/// a lock, whose big version shows the level id.
		/// </summary>
		private void AddIconOverlays(SceneObject icon, GameSubType gameInfo, bool forceLocked, bool bigIcon = false) {
			if (gameInfo.newGame) {
				AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.New, bigIcon);
			}

			if (gameInfo.maintenanceMode) {
				AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Maintenance, bigIcon);
			}
			
			if (gameInfo.featureGame && !gameInfo.upcomming) {
				AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Featured, bigIcon);
			}

			if(gameInfo.upcomming) {
				MakeGoldenIcon(icon);
				AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Comingsoon, bigIcon);
				RemoveOverlayFromIcon(icon, GameIconOverlayFactory.Overlay.DownloadIcon, bigIcon);
			}

			if(_featuresChecker.IsEnabled(FeatureType.PayToUnlockMachine) 
				&& gameInfo.readyForUnlockByMoney) {
				AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Premium, bigIcon);
			}
			
			if (_pluginsManager.IsLocked(gameInfo) || forceLocked) {
				if(_featuresChecker.IsEnabled(FeatureType.PayToUnlockMachine)
					&& gameInfo.readyForUnlockByMoney) {
					AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.PayToUnlock, bigIcon);
				}else {
					if (!gameInfo.upcomming) {
						var lockObject = AddOverlayToIcon(icon, GameIconOverlayFactory.Overlay.Lock, bigIcon);
						if(bigIcon && lockObject != null) {
							var lvlTextObject = lockObject.FindById<TextSceneObject>(LEVEL_TEXT_OBJECT_NAME);
							if(lvlTextObject != null) {
								lvlTextObject.Text = gameInfo.levelTypeId.ToString(CultureInfo.InvariantCulture);
							}
						}
					}
				}
			}
		}
			
		/// <summary>
		/// Clicking only plays the button sound here.
		/// </summary>
		private void OnGameClicked(Button icon, GameSubType gameInfo, GameIconLocation gameIconLocation) {
			_soundManager.PlayButtonClick();
		}

		/// <summary>
		/// A purchase removes only the pay-to-unlock overlay, and only from icons that are not
		/// force-locked.
		/// </summary>
		private void UpdatePurchasedMachine(int gameSubTypeId) {
			foreach(var pair in GetIcons(gameSubTypeId)) {
				if(!pair.ForceLocked) {
					RemoveOverlayFromIcon(pair.Icon, GameIconOverlayFactory.Overlay.PayToUnlock, pair.IsBigIcon);
				}
			}
		}

		#endregion

		#region Factory methods
		
		/// <summary>
		/// Returns the overlay the chosen factory made; callers such as the lock branch check it
		/// for null.
		/// </summary>
		private SceneObject AddOverlayToIcon(SceneObject icon, GameIconOverlayFactory.Overlay overlayType, bool isBig = false) {
			SceneObject overlay;

			if(isBig) {
				overlay = _overlayBigFactory.AddOverlay(icon, overlayType);
			}else {
				overlay = _overlayRegularFactory.AddOverlay(icon, overlayType);
			}

			return overlay;
		}
		
		private void RemoveOverlayFromIcon(SceneObject icon, GameIconOverlayFactory.Overlay overlay, bool isBig = false) {
			if(isBig) {
				_overlayBigFactory.RemoveOverlay(icon, overlay);
			}else {
				_overlayRegularFactory.RemoveOverlay(icon, overlay);
			}
		}

		private void MakeGoldenIcon(SceneObject icon, bool isBig = false) {
			if(isBig) {
				_overlayBigFactory.MakeGoldenIcon(icon);
			}else {
				_overlayRegularFactory.MakeGoldenIcon(icon);
			}
		}
		
		#endregion
		
		#region IListener implementation

		/// <summary>
		/// Start, finish, show-icon, hide-icon and purchase handlers post their work to the game
		/// thread before they touch scene objects.
		/// </summary>
		public void Handle (MachineDownloadStartEvent message)
		{
			Static.Dispatcher.ToGameThreadAsync(() => {
				StartDownloading(message.GameIds);
			});
		}

		public void Handle (MachineDownloadProgressEvent message)
		{
			// Unlike the others, this handler sets progress on the calling thread.
			SetProgress(message.GameId, (float)message.Progress);
		}

		public void Handle (MachineDownloadFinishEvent message)
		{
			Static.Dispatcher.ToGameThreadAsync(() => {
				FinishDownloading(message.GameIds);
			});
		}

		public void Handle (MachineDownloadResetEvent message)
		{
			// Drops every state at once on the calling thread; later lookups begin from fresh,
			// not-downloading states.
			_downloadingStates.Clear();
		}

		public void Handle (MachineDownloadShowIconEvent message)
		{
			Static.Dispatcher.ToGameThreadAsync(() => {
				AddDownloadIconOverlay(message.GameIds);
			});
		}

		public void Handle (MachineDownloadHideIconEvent message)
		{
			Static.Dispatcher.ToGameThreadAsync(() => {
				RemoveDownloadIconOverlay(message.GameIds);
			});
		}

		public void Handle (MachinePurchasedEvent message)
		{
			Static.Dispatcher.ToGameThreadAsync(() => {
				UpdatePurchasedMachine(message.GameSubTypeId);
			});
		}
		
		#endregion
		
	}
}
