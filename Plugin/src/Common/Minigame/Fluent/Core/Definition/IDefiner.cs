/*
 * Fluent definition contracts: The returns a definer so name-value pairs chain, and On chooses one
 * or several areas before them.
 */
namespace Plugin.Common.Minigame.Fluent.Core.Definition
{
    public interface IDefiner
    {
        IDefiner The(string name, string value);
    }

    public interface IOnSingleAreaDefiner
    {
        IDefiner On(string area);
    }

    public interface IOnAreasDefiner
    {
        IDefiner On(params string[] areas);
    }
}
