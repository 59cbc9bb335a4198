/*
 * Narrows the provider to converters from T into SpinResponse.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public interface ISpinProvider<T> : IProvider<T, SpinResponse>
    {
    }
}
