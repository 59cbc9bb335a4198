using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Evtero
{
    /// <summary>
    /// An XML element. One element always gives the same node object.
    /// </summary>
    public class XmlNode
    {
        public XmlNode(string name) : this(new XElement(name))
        {
        }

        XmlNode(XElement element)
        {
            _element = element;
            element.AddAnnotation(this);
        }

        internal static XmlNode Of(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            return element.Annotation<XmlNode>() ?? new XmlNode(element);
        }

        public string Name
        {
            get { return _element.Name.LocalName; }
        }

        /// <summary>
        /// The attribute's value, or null when the element has no such attribute.
        /// </summary>
        public string Attribute(string name)
        {
            var attribute = _element.Attribute(name);
            return attribute != null ? attribute.Value : null;
        }

        public string GetAttributeAsString(string name)
        {
            return Attribute(name);
        }

        /// <summary>
        /// The attribute read as an invariant-culture number, or defaultValue when it is absent.
        /// </summary>
        public double GetAttributeAsDouble(string name, double defaultValue)
        {
            var value = Attribute(name);
            return value != null ? double.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public void AddAtrribute(string name, string value)
        {
            _element.SetAttributeValue(name, value);
        }

        /// <summary>
        /// The first child element of that name, or null.
        /// </summary>
        public XmlNode Element(string name)
        {
            return Of(_element.Element(name));
        }

        public IEnumerable<XmlNode> Elements()
        {
            return _element.Elements().Select(Of);
        }

        public IEnumerable<XmlNode> Elements(string name)
        {
            return _element.Elements(name).Select(Of);
        }

        public IEnumerable<XmlNode> Descendants(string name)
        {
            return _element.Descendants(name).Select(Of);
        }

        /// <summary>
        /// Inserts child before the child element at index; an index past the end appends.
        /// </summary>
        public void InsertChild(XmlNode child, uint index)
        {
            var children = _element.Elements().ToList();
            if (index < children.Count)
            {
                children[(int)index].AddBeforeSelf(child._element);
            }
            else
            {
                _element.Add(child._element);
            }
        }

        /// <summary>
        /// Takes the element out of its parent.
        /// </summary>
        public void Remove()
        {
            if (_element.Parent != null)
            {
                _element.Remove();
            }
        }

        /// <summary>
        /// Takes that child element out of this one.
        /// </summary>
        public void Remove(XmlNode child)
        {
            if (child._element.Parent == _element)
            {
                child._element.Remove();
            }
        }

        public override string ToString()
        {
            return _element.ToString();
        }

        readonly XElement _element;
    }
}
