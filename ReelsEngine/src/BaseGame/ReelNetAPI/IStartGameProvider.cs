/*
 * Narrows the provider to converters from T into StartGameResponse.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public interface IStartGameProvider<T> : IProvider<T, StartGameResponse>
    {
    }
}
