using System.IO;
using Evtero.Video;
using XLog;

namespace Evtero.Content
{
	/// <summary>
	/// The engine's providers. Images are PNG, read for real. The scene, animation, actions, state
	/// machine, sprite sheet, polyline, glyph map, particle, effect and TrueType formats are not
	/// known to this build: for those this factory is a plain stand-in that reports the format as
	/// unavailable and gives no provider, so the load gives null. Video decoding is a device: the
	/// decoder given is a stand-in (see StandInVideoDecoder).
	/// </summary>
	public class ContentProvidersFactory : IContentProvidersFactory
	{
		private readonly IImageProvider _imageProvider = new PngImageProvider();

		public IAnimationProvider GetAnimationProvider(Stream stream)
		{
			return Unavailable<IAnimationProvider>("animation");
		}

		public IEffectResourceProvider GetEffectResourceProvider(Stream stream)
		{
			return Unavailable<IEffectResourceProvider>("effect");
		}

		public IGlyphMapProvider GetGlyphMapProvider(Stream stream)
		{
			return Unavailable<IGlyphMapProvider>("glyph map");
		}

		public IImageProvider GetImageProvider()
		{
			return _imageProvider;
		}

		public IParticlesProvider GetParticlesProvider(Stream stream)
		{
			return Unavailable<IParticlesProvider>("particles");
		}

		public IPolylineSheetProvider GetPolylineSheetProvider(Stream stream)
		{
			return Unavailable<IPolylineSheetProvider>("polyline sheet");
		}

		public ISceneResourceProvider GetSceneResourceProvider(Stream stream)
		{
			return Unavailable<ISceneResourceProvider>("scene");
		}

		public ISceneV2Provider GetSceneV2Provider(Stream stream)
		{
			return Unavailable<ISceneV2Provider>("scene");
		}

		public ISpriteFramesProvider GetSpriteFramesProvider(Stream stream)
		{
			return Unavailable<ISpriteFramesProvider>("sprite sheet");
		}

		public ITTFProvider GetTTFProvider(Stream stream)
		{
			return Unavailable<ITTFProvider>("TrueType font");
		}

		public IActionsProvider GetActionsProvider(Stream stream)
		{
			return Unavailable<IActionsProvider>("actions");
		}

		public IStateMachineProvider GetStateMachineProvider(Stream stream)
		{
			return Unavailable<IStateMachineProvider>("state machine");
		}

		public IVideoDecoder GetVideoDecoder(Stream stream)
		{
			return stream == null ? null : new StandInVideoDecoder();
		}

		private static T Unavailable<T>(string format) where T : class
		{
			LogManager.Default.GetLogger("Content").Warn("Content format unavailable in this build: " + format);
			return null;
		}
	}
}
