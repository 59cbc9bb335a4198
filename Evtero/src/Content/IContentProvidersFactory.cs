using System.IO;
using Evtero.Video;

namespace Evtero.Content
{
	/// <summary>
	/// Gives the provider that reads a stream of each resource kind. A provider is null when the
	/// stream's format cannot be read.
	/// </summary>
	public interface IContentProvidersFactory
	{
		IAnimationProvider GetAnimationProvider(Stream stream);

		IEffectResourceProvider GetEffectResourceProvider(Stream stream);

		IGlyphMapProvider GetGlyphMapProvider(Stream stream);

		IImageProvider GetImageProvider();

		IParticlesProvider GetParticlesProvider(Stream stream);

		IPolylineSheetProvider GetPolylineSheetProvider(Stream stream);

		ISceneResourceProvider GetSceneResourceProvider(Stream stream);

		ISceneV2Provider GetSceneV2Provider(Stream stream);

		ISpriteFramesProvider GetSpriteFramesProvider(Stream stream);

		ITTFProvider GetTTFProvider(Stream stream);

		IActionsProvider GetActionsProvider(Stream stream);

		IStateMachineProvider GetStateMachineProvider(Stream stream);

		IVideoDecoder GetVideoDecoder(Stream stream);
	}
}
