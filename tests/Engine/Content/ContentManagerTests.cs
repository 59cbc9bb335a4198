/*
 * Tests the content managers that read JSON from zip packages built in memory or written to a
 * temporary asset folder. They cover HierarchicContentManager lookup through a parent chain,
 * CompositeContentManager.Build opening a per-game zip on top of a common manager, and how missing
 * names and unreadable types are handled. Each test instance creates its own folder in the
 * constructor and deletes it in Dispose. Stand, a DispatchProxy, fakes the platform and file
 * system so a Game can reach that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Evtero;
using Evtero.Content;
using Evtero.FileSystem;
using Evtero.Storage;
using Newtonsoft.Json.Linq;
using Xunit;
using ZipFile = Evtero.Storage.ZipFile;

namespace EngineTests.Content
{
    public class ContentManagerTests : IDisposable
    {
        /// <summary>
        /// A new guid per instance keeps tests that run at the same time from sharing files.
        /// </summary>
        private readonly string _assets = Path.Combine(Path.GetTempPath(), "evtero-content-" + Guid.NewGuid().ToString("N"));

        public ContentManagerTests()
        {
            Directory.CreateDirectory(_assets);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the zips a test wrote.
            Directory.Delete(_assets, true);
        }

        /// <summary>
        /// A zip of name/text pairs; the first entry is stored, the others deflated.
        /// </summary>
        private static byte[] MakeZip(params string[] nameAndText)
        {
            MemoryStream data = new MemoryStream();
            // leaveOpen is true so the MemoryStream stays usable after the archive is disposed.
            // Disposing the archive writes the zip's central directory, so ToArray after the using
            // block returns a complete zip.
            using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                // Arguments come in name/text pairs; an odd count would index past the end.
                for (int i = 0; i < nameAndText.Length; i += 2)
                {
                    // As a result, every zip with more than one entry holds both a stored and a
                    // deflated entry for the storage to read.
                    ZipArchiveEntry entry = zip.CreateEntry(nameAndText[i], i == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    using (StreamWriter writer = new StreamWriter(entry.Open()))
                    {
                        writer.Write(nameAndText[i + 1]);
                    }
                }
            }
            return data.ToArray();
        }

        [Fact]
        public void HierarchicManagerLoadsItsOwnFolderAndFallsBackToTheParent()
        {
            // config.json exists under both folders, while shared.json and popup.json exist under
            // only one.
            ZipFile package = ZipFile.CreateZipFile(new MemoryStream(MakeZip(
                "Common/config.json", "{ \"from\": \"common\" }",
                "Common/shared.json", "{ \"from\": \"common shared\" }",
                "Popups/popup.json", "{ \"from\": \"popups\" }",
                "Popups/config.json", "{ \"from\": \"popups config\" }")), "package.zip");
            // Each ZipFileStorage sees only names under its prefix, so managers load "config.json"
            // rather than "Common/config.json". popups takes common as its parent.
            using (HierarchicContentManager common = new HierarchicContentManager(null, new ZipFileStorage(package, "Common/")))
            using (HierarchicContentManager popups = new HierarchicContentManager(common, null, new ZipFileStorage(package, "Popups/")))
            {
                Assert.Equal("popups", (string)popups.Load<JObject>("popup.json")["from"]);
                // The child's own file wins over the parent's file of the same name.
                Assert.Equal("popups config", (string)popups.Load<JObject>("config.json")["from"]);
                // A name the child lacks is taken from the parent.
                Assert.Equal("common shared", (string)popups.Load<JObject>("shared.json")["from"]);
                Assert.Equal("common", (string)common.Load<JObject>("config.json")["from"]);
                // The parent lacks the popup, and asks no one.
                Assert.Null(common.Load<JObject>("popup.json"));
            }
        }

        [Fact]
        public void CompositeManagerOpensThePackageZipAndFallsBackToTheParent()
        {
            File.WriteAllBytes(Path.Combine(_assets, "package.zip"), MakeZip("Common/shared.json", "{ \"n\": 1 }"));
            File.WriteAllBytes(Path.Combine(_assets, "game14.zip"), MakeZip("slot/slot.json", "{ \"n\": 14 }"));
            // The fake platform answers FileSystem with a fake file system whose AssetStorage is a
            // FileStorage over the temp folder. Every other member returns null.
            Game game = new Game(Stand.Create<IPlatform>("FileSystem", Stand.Create<IFileSystem>("AssetStorage", new FileStorage(_assets))));
            ZipFile package = ZipFile.CreateZipFile(game.Platform.FileSystem.AssetStorage, "package.zip");
            using (HierarchicContentManager common = new HierarchicContentManager(game, new ZipFileStorage(package, "Common/")))
            {
                // Build with "game14" finds game14.zip in asset storage. Names inside it keep
                // their full path, and names it lacks fall back to common.
                using (IHierarchicContentManager slot = CompositeContentManager.Build(game, common, "game14"))
                {
                    Assert.Equal(14, (int)slot.Load<JObject>("slot/slot.json")["n"]);
                    Assert.Equal(1, (int)slot.Load<JObject>("shared.json")["n"]);
                    using (StreamReader reader = new StreamReader(slot.OpenStream("slot/slot.json")))
                    {
                        Assert.Contains("14", reader.ReadToEnd());
                    }
                }
                // When there is no game15.zip, Build returns null instead of a manager.
                Assert.Null(CompositeContentManager.Build(game, common, "game15"));
            }
        }

        [Fact]
        public void MissingNameGivesNullAndTheFailureIsReported()
        {
            ZipFile package = ZipFile.CreateZipFile(new MemoryStream(MakeZip("a.json", "{}")), "package.zip");
            // The child's "sub/" prefix matches nothing, and its parent holds only a.json, so
            // every lookup below misses in both.
            using (HierarchicContentManager parent = new HierarchicContentManager(null, new ZipFileStorage(package)))
            using (HierarchicContentManager child = new HierarchicContentManager(parent, null, new ZipFileStorage(package, "sub/")))
            using (HttpContentManager http = new HttpContentManager(null, new ZipFileStorage(package)))
            {
                Assert.Null(child.Load<JObject>("missing.json"));
                Assert.Null(child.OpenStream("missing.json"));
                string failed = null;
                // The HTTP manager reports the name it failed to load through this event while
                // still returning null.
                http.ResourceLoadFailed += name => failed = name;
                Assert.Null(http.Load<JObject>("offers/missing.json"));
                Assert.Equal("offers/missing.json", failed);
                // A kind of resource no reader reads is an error, not a missing name.
                Assert.Throws<NotSupportedException>(() => child.Load<Uri>("a.json"));
            }
        }

        /// <summary>
        /// Answers the property getters named in Values, and null for any other member.
        /// </summary>
        public class Stand : DispatchProxy
        {
            /// <summary>
            /// Keys are accessor method names such as "get_FileSystem".
            /// </summary>
            public Dictionary<string, object> Values = new Dictionary<string, object>();

            public static T Create<T>(string property, object value)
            {
                // DispatchProxy.Create returns an object that both implements T and derives from
                // Stand, which allows the cast back to Stand.
                T stand = DispatchProxy.Create<T, Stand>();
                ((Stand)(object)stand).Values["get_" + property] = value;
                return stand;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                object value;
                // Unknown members, including methods, get null.
                return Values.TryGetValue(targetMethod.Name, out value) ? value : null;
            }
        }
    }
}
