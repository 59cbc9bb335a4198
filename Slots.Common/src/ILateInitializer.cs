namespace Slots.Common
{
    /// <summary>
    /// Starts the services that wait until the pre-lobby has loaded the settings.
    /// </summary>
    public interface ILateInitializer
    {
        void Initialize();
    }
}
