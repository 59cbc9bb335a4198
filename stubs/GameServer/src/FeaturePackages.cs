// Game server stand-in (see Server): the feature packages it serves, as empty zips (their scenes are not written).
using System;
using System.IO;
using System.IO.Compression;

namespace GameServer
{
    /// <summary>
    /// The feature packages the app downloads from servers:remote_assets_url: the jackpot's, the
    /// deposit box's and the seasonal one. Each is built here as a zip with no entries: their scenes
    /// are not written, and only the scenes name their art.
    /// </summary>
    public class FeaturePackages
    {
        private static readonly string[] Names = { "jackpot.zip", "deposit_box.zip", "package_ny.zip" };

        /// <summary>
        /// The package's bytes, or null and 404 for a name that is no package.
        /// </summary>
        public byte[] Answer(string name, out int status)
        {
            if (Array.IndexOf(Names, name) < 0)
            {
                status = 404;
                return null;
            }
            status = 200;
            using (var stream = new MemoryStream())
            {
                using (new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                }
                return stream.ToArray();
            }
        }
    }
}
