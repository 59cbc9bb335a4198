// A plain stand-in of the Android API (no Android runs here): the app's compiled resources. Their
// ids are the constants of the app's Resource class (nested Drawable, Layout, Id, String ...
// classes, as Xamarin generates it); string values are read from the Resources/values/*.xml files
// shipped next to the assembly holding that class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();

        /// <summary>
        /// The first of the app's assemblies with a Resource class has the resources; with none
        /// there are no resources.
        /// </summary>
        public Resources(IEnumerable<Assembly> appAssemblies)
        {
            var resourceClass = appAssemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            if (resourceClass == null)
            {
                return;
            }
            foreach (var kind in resourceClass.GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    _ids[kind.Name + "/" + field.Name] = (int)field.GetValue(null);
                }
            }
            var values = Path.Combine(Path.GetDirectoryName(resourceClass.Assembly.Location), "Resources", "values");
            if (!Directory.Exists(values))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(values, "*.xml"))
            {
                foreach (var element in XDocument.Load(file).Root.Elements("string"))
                {
                    int id;
                    if (_ids.TryGetValue("String/" + (string)element.Attribute("name"), out id))
                    {
                        _strings[id] = element.Value;
                    }
                }
            }
        }

        /// <summary>
        /// 0 when there is no such resource, as on Android.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            int id;
            return _ids.TryGetValue(defType + "/" + name, out id) ? id : 0;
        }

        public string GetString(int id)
        {
            string value;
            if (!_strings.TryGetValue(id, out value))
            {
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
            return value;
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
