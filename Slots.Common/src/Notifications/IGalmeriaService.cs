namespace Slots.Common.Notifications
{
    /// <summary>
    /// Push notifications and the inbox (Galmeria).
    /// </summary>
    public interface IGalmeriaService
    {
        void Initialize();
    }
}
