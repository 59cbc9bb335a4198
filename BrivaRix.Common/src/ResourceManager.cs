/*
 * Loads game assets from zip packages and hands out content managers rooted at folders inside
 * them. A bundled "package.zip" is opened at construction and backs the shared Common and Sounds
 * managers. Per-feature managers are built lazily under the Common manager. SwitchToSpecialAssets
 * and SwitchToDefaultAssets swap the active zip and rebuild only the Popups and Lobby children.
 * Per-feature remote zips are opened on demand and cached. Every zip-backed manager is recorded in
 * _zipFiles so GetZipFile can map a manager back to the archive it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Content;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.RemoteAssets;

namespace BrivaRix.Common
{
	public class ResourceManager : IResourceManager, IDisposable
	{
	    /// <summary>
	    /// The ordinal of each member indexes _contentManagers and _contentManagersNodes, and its
	    /// Value attribute holds the folder path inside the zip. Friends shares the Popups tree
	    /// under "Popups/Gift/".
	    /// </summary>
	    private enum ContentType
		{
			[Value("Popups/")]
			Popups,
			[Value("Popups/Gift/")]
			Friends,
			[Value("Lobby/")]
			Lobby,
            [Value("Panels/ContestInGame/")]
            Contests,
            [Value("Popups/ReplayBonusPopup/")]
            PayToReplayPopup,
            [Value("Popups/LevelUp/")]
            LevelUp,
		}

		private Game _game;
	    private readonly IPlatform _platform;
	    private IPathResolver _pathResolver;
		/// <summary>
		/// Lazily built parent nodes, one slot per ContentType; a slot stays null until
		/// GetContentManager(ContentType) first asks for it.
		/// </summary>
		private ContentManagerNode[] _contentManagers;
		/// <summary>
		/// The zip-backed child most recently attached for each ContentType, kept so
		/// RemoveContentManagers can detach and dispose it.
		/// </summary>
		private HierarchicContentManager[] _contentManagersNodes;
	    private ISpecialAssetsManager _specialAssetsManager;
	    private readonly UserSettings _userSettings;
	    private readonly RemoteAssetsManager _remoteAssetsManager;
        /// <summary>
        /// Cache of remote feature managers; failed loads are not stored here, so they are retried
        /// on the next request.
        /// </summary>
        private Dictionary<RemoteFetureTypes, IHierarchicContentManager> _remoteAssetsManagers;
	    /// <summary>
	    /// Reverse lookup from a manager to the zip it reads, filled by Initialize, CreateNode and
	    /// CreateRemoteAssetsContentManager.
	    /// </summary>
	    private Dictionary<IHierarchicContentManager, ZipFile> _zipFiles;
	    public string CurrentPackageName { get; private set; }
	    
        public ZipFile AssetsZipFile { get; private set; }
		public IContentManager SoundsContentManager { get; private set; }
		public IHierarchicContentManager CommonContentManager { get; private set; }

        public ResourceManager(Game game, IPlatform platform, IPathResolver pathResolver, UserSettings userSettings, RemoteAssetsManager remoteAssetsManager)
		{
			_game = game;
            _platform = platform;
            _pathResolver = pathResolver;
		    _userSettings = userSettings;
		    CurrentPackageName = "package.zip";
            _remoteAssetsManagers = new Dictionary<RemoteFetureTypes, IHierarchicContentManager>();
            _zipFiles = new Dictionary<IHierarchicContentManager, ZipFile>();
            _remoteAssetsManager = remoteAssetsManager;
            Initialize();
		}

	    public void Dispose()
		{
            // Only releases and disposes when a zip was opened, which Initialize already does from
            // the constructor.
            if (AssetsZipFile != null)
            {
                AssetsZipFile.Release();
                // Union merges the parent nodes with their zip children, and the null filter skips
                // content types that were never requested.
                foreach (var disposable in _contentManagers.Cast<IDisposable>().Union(_contentManagersNodes).Where(x => x != null))
                {
                    disposable.Dispose();
                }

                CommonContentManager.Dispose();
                SoundsContentManager.Dispose();
            }
		}

		public void SetSpecialAssetsManager(ISpecialAssetsManager specialAssetsManager)
		{
			_specialAssetsManager = specialAssetsManager;
		}

        /// <summary>
        /// Releases the previous archive before replacing it, then takes one reference on the new
        /// one, which the holder keeps until the next swap or Dispose.
        /// </summary>
        private void CreateZipFile(string packageName)
        {
            if (AssetsZipFile != null)
            {
                AssetsZipFile.Release();
            }

            AssetsZipFile = ZipFile.CreateZipFile(_game.Platform.FileSystem.AssetStorage, packageName);
            AssetsZipFile.AddReference();
        }

        /// <summary>
        /// Common and Sounds stay bound to the bundled package even after a switch to special
        /// assets. Only the per-type children are rebuilt.
        /// </summary>
        public void Initialize()
		{
            CreateZipFile("package.zip");
		    CommonContentManager = new HierarchicContentManager(_game, new ZipFileStorage(AssetsZipFile, "Common/")) { Tag = "Common/" };
		    SoundsContentManager = new ContentManager(_game, new ZipFileStorage(AssetsZipFile, "Sounds/")) { Tag = "Sounds/" };

			// Both arrays are sized from the enum so that any ContentType cast to int is a valid
			// index.
			var count = Enum.GetValues(typeof(ContentType)).Length;
			_contentManagers = new ContentManagerNode[count];
			_contentManagersNodes = new HierarchicContentManager[count];
		    _zipFiles.Add(CommonContentManager, AssetsZipFile);
		}

		private ContentManagerNode CreateContentManager(ContentType type)
        {
            var node = new ContentManagerNode(CommonContentManager) { Tag = type.ToString() };
            switch (type)
            {
                case ContentType.Popups:
                case ContentType.Friends:
                case ContentType.Contests:
                case ContentType.PayToReplayPopup:
                    // Popups, Friends, Contests and PayToReplayPopup also get a path-resolving
                    // file manager. Lobby and LevelUp only get the zip child.
                    var contentManager = new ResolvingFileContentManager(_game, _pathResolver) { Tag = type.ToString() };
                    node.AddContent(contentManager);
                    break;
            }
            
            // Binds the child to whichever zip is current at creation time, so types created after
            // a switch read the special package.
            CreateNode(type, node, AssetsZipFile);
            return node;
		}

		/// <summary>
		/// Reverses CreateContentManagers for the same two types. The child is detached from its
		/// node before it is disposed, so the node never holds a disposed child.
		/// </summary>
		private void RemoveContentManagers()
		{
		    for (int i = 0; i < _contentManagers.Length; i++)
		    {
                switch ((ContentType)i)
                {
                    case ContentType.Popups:
                    case ContentType.Lobby:
                        var node = _contentManagers[i];
		                if (node != null)
		                {
                            var child = _contentManagersNodes[i];
                            node.RemoveContent(child);
                            child.Dispose();
		                }
                        break;
		        }
            } 
		}

		/// <summary>
		/// Reattaches a fresh zip child for Popups and Lobby, but only if that node was already
		/// created. Types that have not been requested yet bind to the new zip later, when they are
		/// first created.
		/// </summary>
		private void CreateContentManagers(ZipFile zp)
		{
			for (int i = 0; i < _contentManagers.Length; i++)
			{
                switch ((ContentType)i)
                {
                    case ContentType.Popups:
                    case ContentType.Lobby:
                        var node = _contentManagers[i];
                        if (node != null)
                        {
                            CreateNode((ContentType)i, node, zp);
                        }
					    break;
                }
			}
		}

        public void SwitchToSpecialAssets(string fileName, bool renameTmpFIle)
		{
            var localPackageFileName = _userSettings.GetPackageLocalFileName(fileName);
            // If no temp download is being promoted and no local package exists, nothing is
            // switched and the current assets stay active.
            if (!renameTmpFIle && !_specialAssetsManager.Storage.FileExists(localPackageFileName))
            {
                return;
            }
            // Children are detached before the old zip is released so that nothing keeps reading
            // the old archive.
            RemoveContentManagers();
		    if (AssetsZipFile != null)
		    {
		        AssetsZipFile.Release();
		    }
		    if(renameTmpFIle && _specialAssetsManager.Storage.FileExists(fileName + "_tmp"))
            {
                // Promotes "<name>_tmp" into the first free slot from "<name>_0.zip" to
                // "<name>_9.zip" and deletes occupied slots other than the current package.
                // Example: current is x_0 and x_1 exists. Slot 0 is kept, x_1 is deleted, and the
                // temp file becomes x_2. Then x_3 onward is deleted up to the first missing file.
                for (int i = 0; i < 10; i++)
                {
                    var newFileName = fileName.Replace(".zip", "_" + i + ".zip");
                    if (_specialAssetsManager.Storage.FileExists(newFileName) == false)
                    {
                        _specialAssetsManager.Storage.RenameFile(fileName + "_tmp", newFileName);
                        _specialAssetsManager.Storage.ApplyPlatformAttributes(newFileName);
                        _userSettings.SetPackageLocalFileName(fileName, newFileName);

                        for (int j = i + 1; j < 10; j++)
                        {
                            var fileNameToDelete = fileName.Replace(".zip", "_" + j + ".zip");
                            if(_specialAssetsManager.Storage.FileExists(fileNameToDelete)==false)
                                break;
                            _specialAssetsManager.Storage.DeleteFile(fileNameToDelete);
                        }
                     
                        break;
                    }
                    // Leaving the active package in place keeps the file that the stored local
                    // name still points to if the rename never happens.
                    if (newFileName != localPackageFileName)  // prevent deleting the current package
                    {
                        _specialAssetsManager.Storage.DeleteFile(newFileName);
                    }
                }
            }
			CurrentPackageName = fileName;
            var zp = ZipFile.CreateZipFile(_specialAssetsManager.Storage.OpenRead(_userSettings.GetPackageLocalFileName(fileName)), _userSettings.GetPackageLocalFileName(fileName));
			// A null result falls back to the bundled package, although CurrentPackageName keeps
			// the special name.
			if (zp == null)
			{
                zp = ZipFile.CreateZipFile(_game.Platform.FileSystem.AssetStorage, "package.zip");
			}
		    AssetsZipFile = zp;
		    AssetsZipFile.AddReference();
			CreateContentManagers(zp);
		}

		public void SwitchToDefaultAssets()
		{
            // "package.zip" doubles as the marker for default assets, so repeated calls do
            // nothing.
            if (CurrentPackageName=="package.zip")
			{
				return;
			}
			CurrentPackageName = "package.zip";
			RemoveContentManagers();
            var zp = ZipFile.CreateZipFile(_game.Platform.FileSystem.AssetStorage, "package.zip");
		    if (AssetsZipFile != null)
		    {
		        AssetsZipFile.Release();
		    }
		    AssetsZipFile = zp;
		    AssetsZipFile.AddReference();
			CreateContentManagers(zp);
		}

        public IHierarchicContentManager GetContentManager(RemoteFetureTypes remoteFetureType)
        {
            IHierarchicContentManager contentManager;
            _remoteAssetsManagers.TryGetValue(remoteFetureType, out contentManager);
            // A failed load leaves null here; callers receive null rather than an exception.
            if (contentManager == null)
            {
                contentManager = CreateRemoteAssetsContentManager(remoteFetureType);
            }

            return contentManager;
        }

	    /// <summary>
	    /// Both a null manager and one not found in _zipFiles map to the current main archive.
	    /// </summary>
	    public ZipFile GetZipFile(IHierarchicContentManager contentManager)
	    {
	        if (contentManager == null)
	        {
	            return AssetsZipFile;
	        }

	        ZipFile zipFile;
	        _zipFiles.TryGetValue(contentManager, out zipFile);
	        if (zipFile == null)
	        {
	            return AssetsZipFile;
	        }

	        return zipFile;
    }

	    private void CreateNode(ContentType type, ContentManagerNode node, ZipFile zp)
		{
            var child = new HierarchicContentManager(_game, new ZipFileStorage(zp, type.String())) { Tag = type.ToString() };
		    node.AddContent(child);
			_contentManagersNodes[(int)type] = child;
		    // Dictionary.Add requires the child to be new. Each call constructs a fresh manager,
		    // so the key is always unique.
		    _zipFiles.Add(child, zp);
		}

		/// <summary>
		/// Creates the node on first request and returns the cached node afterwards, so every
		/// caller of a given type shares one instance.
		/// </summary>
		private IContentManager GetContentManager(ContentType type)
		{
            if (_contentManagers[(int)type] == null)
            {
                var node = CreateContentManager(type);
                _contentManagers[(int)type] = node;
            }
			return _contentManagers[(int)type];
		}

        private IHierarchicContentManager CreateRemoteAssetsContentManager(RemoteFetureTypes remoteFetureType, string path = "")
        {
            // The archive name comes from the enum member's name, so a member named Foo reads
            // "Foo.zip" from remote storage.
            string zipFileName = remoteFetureType + ".zip";
            try
            {
                var stream = _remoteAssetsManager.Storage.OpenRead(zipFileName);
                if (stream == null)
                    return null;

                var zp = ZipFile.CreateZipFile(stream, zipFileName);
                // The default empty path roots the manager at the top of the remote archive.
                var contentManager = new HierarchicContentManager(_game, new ZipFileStorage(zp, path));
                _remoteAssetsManagers.Add(remoteFetureType, contentManager);
                _zipFiles.Add(contentManager, zp);
                return contentManager;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public IContentManager GetPayToReplayPopupContentManager()
        {
            return GetContentManager(ContentType.PayToReplayPopup);
        }

        public IContentManager GetPopupContentManager()
        {
            return GetContentManager(ContentType.Popups);
        }

		public IContentManager GetLobbyContentManager()
		{
			return GetContentManager(ContentType.Lobby);
		}

		public IContentManager GetFriendsContentManager()
		{
			return GetContentManager(ContentType.Friends);
		}

        public IContentManager GetLevelUpContentManager()
        {
            return GetContentManager(ContentType.LevelUp);
        }

        /// <summary>
        /// Unlike the getters, this builds a new node on every call and does not cache it in
        /// _contentManagers. Only the child's slot in _contentManagersNodes is overwritten.
        /// </summary>
        public IContentManager CreateContestsContentManager()
		{
            return CreateContentManager(ContentType.Contests);
		}

	}
}
