/*
 * Declares the resource manager contract: the assets zip file, sound and common content managers,
 * and getters for the content managers of popups, lobby, friends, level-up and contests. It also
 * covers switching between special and default assets, and setting a special assets manager. The
 * interface itself fixes no call order between Initialize and the other members.
 */
using Evtero.Content;
using Evtero.Storage;
using Slots.Common.Machines;
using Slots.Common.RemoteAssets;

namespace BrivaRix.Common
{
    public interface IResourceManager
    {
        ZipFile AssetsZipFile { get; }
        IContentManager SoundsContentManager { get; }
        IHierarchicContentManager CommonContentManager { get; }
        void SetSpecialAssetsManager(ISpecialAssetsManager specialAssetsManager);
        void Initialize();
        void SwitchToSpecialAssets(string fileName, bool renameTmpFIle);
        void SwitchToDefaultAssets();
        IHierarchicContentManager GetContentManager(RemoteFetureTypes remoteFetureType);
        ZipFile GetZipFile(IHierarchicContentManager contentManager);
        IContentManager GetPayToReplayPopupContentManager();
        IContentManager GetPopupContentManager();
        IContentManager GetLobbyContentManager();
        IContentManager GetFriendsContentManager();
        IContentManager GetLevelUpContentManager();
        IContentManager CreateContestsContentManager();
    }
}
