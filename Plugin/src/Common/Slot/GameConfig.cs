/*
 * Adapts the raw ReelsEngineConfig to the engine's config interfaces. Speeds are scaled by frame
 * rate and screen height, and defaults are applied for blink settings. GameConfig builds one
 * static, one anticipation and three spin configs up front, and its properties return those same
 * instances.
 */
using ReelsEngine.BaseGame.Config;
using NewReelsEngine.Config;

namespace Plugin.Common.Slot
{
	public class GameConfig : IGameConfig
	{
		readonly IStaticConfig _staticConfig;
		readonly IAnticipationConfig _anticipationConfig;
		readonly ISpinConfig _regularSpinConfig;
		readonly ISpinConfig _freeSpinConfig;
		readonly ISpinConfig _giftSpinConfig;

		/// <summary>
		/// heightResolution rescales speeds so that a 640-high screen keeps the configured value.
		/// </summary>
		public GameConfig(ReelsEngineConfig config, int heightResolution)
		{
			_staticConfig = new StaticConfig(config.staticConfig);
			_anticipationConfig = new AnticipationConfig(config.anticipationConfig, config.staticConfig.spinFrameRate, heightResolution);
			// Uses spinTypesConfigs entries 0, 1 and 3 for regular, free and gift spins. Entry 2
			// is not read, and the array needs at least four entries.
			_regularSpinConfig = new SpinConfig(config.spinTypesConfigs[0], config.staticConfig.spinFrameRate, heightResolution);
			_freeSpinConfig = new SpinConfig(config.spinTypesConfigs[1], config.staticConfig.spinFrameRate, heightResolution);
			_giftSpinConfig = new SpinConfig(config.spinTypesConfigs[3], config.staticConfig.spinFrameRate, heightResolution);
		}

		public IStaticConfig StaticConfig { get { return _staticConfig; } }
		public IAnticipationConfig AnticipationConfig { get { return _anticipationConfig; } }
		public ISpinConfig RegularSpinConfig { get { return _regularSpinConfig; } }
		public ISpinConfig FreeSpinConfig { get { return _freeSpinConfig; } }
		public ISpinConfig GiftSpinConfig { get { return _giftSpinConfig; } }
	}

	public class SpinConfig : ISpinConfig
	{
		readonly SpinTypeConfig _config;
		readonly int _fps;
		readonly int _heightResolution;

		public SpinConfig(SpinTypeConfig config, int fps, int heightResolution)
		{
			_config = config;
			_fps = fps;
			_heightResolution = heightResolution;
		}

		public int[][] SpinedReels { get { return _config.reels; } }
		/// <summary>
		/// Configured speed times fps, scaled by height over 640. For example, 2 at 60 fps on a
		/// 1280-high screen gives 240. The division comes last, so truncation happens only once.
		/// </summary>
		public int SpinSpeed { get { return _config.spinSpeed * _fps * _heightResolution / 640; } }

		/// <summary>
		/// Anticipation is always on, whatever the raw config says.
		/// </summary>
		public bool UseAnticipation { get { return true; } }
		public int[] Directions { get { return _config.directions; } }
		public int AccelerationDuration { get { return _config.accelerationDuration; } }
		public int SpinStartDelay { get { return _config.spinStartDelay; } }
		public int SpinStopDelay { get { return _config.spinStopDelay; } }
		public int ContinueDuration { get { return _config.continueDuration; } }
		/// <summary>
		/// Returns twice the configured delay.
		/// </summary>
		public int NoWinDelay { get { return 2 * _config.noWinDelay; } }

		public float BlinkDuration
		{
			// Values of 500 or less become 500: 300 gives 500, and 800 stays 800.
			get { return _config.blinkDuration > 500f ? _config.blinkDuration : 500f; }
		}

		public int BlinkIterations
		{
			// Zero or negative counts fall back to 3 blinks.
			get { return _config.linkeBlink > 0 ? _config.linkeBlink : 3; }
		}

		public int[] SymbolReels { get { return _config.superSymbolsReels; } }
	}

	public class AnticipationConfig : IAnticipationConfig
	{
		readonly NewReelsEngine.Config.AnticipationConfig _config;
		readonly int _fps;
		readonly int _heightResolution;

		public AnticipationConfig(NewReelsEngine.Config.AnticipationConfig config, int fps, int heightResolution)
		{
			_config = config;
			_fps = fps;
			_heightResolution = heightResolution;
		}

		/// <summary>
		/// Scaled the same way as SpinConfig.SpinSpeed.
		/// </summary>
		public int AnticipatedSpinSpeed { get { return _config.spinSpeed * _fps * _heightResolution / 640; } }
		public int AcceleratedDuration
		{
			// Fixed at 20 regardless of config.
			get { return 20; }
		}

		public int[][] AnticipationReels { get { return _config.anticipationReels; } }
		public int[][] AdditionalAnticipationIcons { get { return _config.additionalAnticipationIcons; } }
		public int[] AnticipationIcons { get { return _config.anticipationIcons; } }
		public int[] MinIconsForWin { get { return _config.anticipationMinIconsForWin; } }
		public int ContinueDurationAnticipating { get { return _config.continueDurationAnticipating; } }
		public int ContinueDurationNotAnticipating { get { return _config.continueDurationNotAnticipating; } }
	}

	/// <summary>
	/// Passes the reel strips and heights through unchanged.
	/// </summary>
	public class StaticConfig : IStaticConfig
	{
		readonly NewReelsEngine.Config.StaticConfig _config;

		public StaticConfig(NewReelsEngine.Config.StaticConfig config)
		{
			_config = config;
		}

		public int[][] SpinedReels { get { return _config.reels; } }
		public int[] ReelsHeight { get { return _config.reelsHeight; } }
	}
}
