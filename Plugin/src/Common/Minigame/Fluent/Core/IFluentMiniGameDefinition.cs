/*
 * Declares minigame content: sounds and scenes use a plain definer, objects and choices take one
 * area, and states take several areas.
 */
using Plugin.Common.Minigame.Fluent.Core.Definition;

namespace Plugin.Common.Minigame.Fluent.Core
{
    public interface IFluentMiniGameDefinition
    {
        void DefineSounds(IDefiner define);
        void DefineScenes(IDefiner define);
        void DefineSceneObjects(IOnSingleAreaDefiner define);
        void DefineChoices(IOnSingleAreaDefiner define);
        void DefineStates(IOnAreasDefiner define);
    }
}
