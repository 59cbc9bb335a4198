/*
 * Non-generic ZipArchive that uses FastZipStrategy and passes its constructor arguments unchanged
 * to the generic base.
 */
using Evtero.Zip;
using System.IO;

namespace Evtero.Zip
{
    public class ZipArchive : ZipArchive<FastZipStrategy>
    {
        public ZipArchive(Stream input, bool caseSensitive = true, bool leaveOpen = false)
            : base(input, caseSensitive, leaveOpen) { }
    }
}
