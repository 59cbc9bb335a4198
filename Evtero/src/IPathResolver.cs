namespace Evtero
{
    /// <summary>
    /// Where the platform's files the content loads come from (its fonts).
    /// </summary>
    public interface IPathResolver
    {
        string[] Fonts { get; }
    }
}
