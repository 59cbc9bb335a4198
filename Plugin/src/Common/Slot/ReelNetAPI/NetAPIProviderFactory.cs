using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.ReelNetAPI
{
    /// <summary>
    /// Реализация фабрики провайдеров. Фабрика подготовлена для SlotsCommon.Plugin. 
    /// </summary>
    public class NetAPIProviderFactory : ProviderFactory
    {
        /// <summary>
        /// Создает новую фабрику, с базовым набором провайдеров.
        /// </summary>
        public NetAPIProviderFactory()
        {
            // The three providers below are registered from the constructor, so every factory
            // starts with them.
            RegisterProviders();
        }

        /// <summary>
        /// Регистрирует основные провайдеры.
        /// </summary>
        protected void RegisterProviders()
        {
            // Each registration maps a plugin server model type to the reel engine response type
            // that its provider produces.
            Register<SpinGameResponse, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>(new SpinResponseProvider());
            Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}
