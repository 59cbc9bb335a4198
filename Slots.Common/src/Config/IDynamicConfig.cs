namespace Slots.Common.Config
{
    /// <summary>
    /// The settings shipped with the app, as the rooms manager takes them.
    /// </summary>
    public interface IDynamicConfig
    {
        string StageName { get; set; }

        string GetValueAsString(string key);
    }
}
