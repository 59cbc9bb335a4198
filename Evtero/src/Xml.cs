/*
 * Parses an XDocument from a stream and hands out its root element as an XmlNode. After Dispose,
 * Root reads as null.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Evtero
{
    /// <summary>
    /// A loaded XML document.
    /// </summary>
    public class Xml : IDisposable
    {
        Xml(XDocument document)
        {
            _document = document;
        }

        public static Xml Load(Stream stream)
        {
            return new Xml(XDocument.Load(stream));
        }

        public XmlNode Root
        {
            // Of hands back the node already attached to the root element, so repeated reads give
            // one object.
            get { return _document != null ? XmlNode.Of(_document.Root) : null; }
        }

        public void Dispose()
        {
            _document = null;
        }

        XDocument _document;
    }
}
