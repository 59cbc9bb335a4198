namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// How a table view sizes its rows: from its binding's size hints, or all at the default size.
    /// </summary>
    public enum ResizeMode
    {
        Contents,
        Manual
    }
}
