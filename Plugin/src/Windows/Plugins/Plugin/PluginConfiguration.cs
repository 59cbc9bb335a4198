/*
 * Reads key/value settings from slot/map.xml in a zip package into five string dictionaries, one
 * for each section element: machine, scatter, freespins, paytable and bonus. The constructor loads
 * them once, and any failure to open or parse the file leaves the maps not yet filled empty.
 * GetValue looks up four of the sections by type, while the paytable and bonus maps are also
 * exposed whole through properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evtero.Storage;
using Evtero;

namespace Plugin.Windows.Plugins.Plugin
{
    public class PluginConfiguration
    {
        /// <summary>
        /// True only when map.xml was opened and all five sections loaded without an exception.
        /// </summary>
        private bool isConfigWasFound;

        private Dictionary<string, string> m_machineMap = new Dictionary<string, string>();

        private Dictionary<string, string> m_scatterMap = new Dictionary<string, string>();

        private Dictionary<string, string> m_freespinMap = new Dictionary<string, string>();

        private Dictionary<string, string> m_paytableMap = new Dictionary<string, string>();

        private Dictionary<string, string> m_bonusConfiguration = new Dictionary<string, string>();

        /// <summary>
        /// A null stream or any exception, including a name repeated within a section, is swallowed
        /// and marks the configuration as not found.
        /// </summary>
        public PluginConfiguration(ZipFileStorage storage)
        {

            try
            {
                var stream = storage.OpenStream(@"slot/map.xml");
                if (stream != null)
                {
                    LoadMap(stream);
                    isConfigWasFound = true;
                }
                else
                {
                    isConfigWasFound = false;
                }
            }
            catch (Exception)
            {
                isConfigWasFound = false;
            }
        }

        private void LoadMap(Stream packageStream)
        {
            using (var xml = Xml.Load(packageStream))
            {
                var root = xml.Root;
                // Maps are replaced one at a time, so an exception partway through leaves the
                // later maps as their initial empty dictionaries.
                m_machineMap = FillMap(root, "machine");
                m_scatterMap = FillMap(root, "scatter");
                m_freespinMap = FillMap(root, "freespins");
                m_paytableMap = FillMap(root, "paytable");
                m_bonusConfiguration = FillMap(root, "bonus");
            }
        }

        private static Dictionary<string, string> FillMap(XmlNode root, string name)
        {
            var map = new Dictionary<string, string>();
            var node = root.Element(name);
            if (node != null)
            {
                // Each child element supplies one pair from its name and value attributes;
                // children missing either attribute are skipped, and a repeated name makes Add
                // throw.
                foreach (var element in node.Elements())
                {
                    var key = element.Attribute("name");
                    var value = element.Attribute("value");
                    if (key != null && value != null)
                    {
                        map.Add(key, value);
                    }

                }
            }

            return map;
        }

        public string GetValue(ConfigurationSectionType type, string key)
        {
            string value;

            switch (type)
            {
                case ConfigurationSectionType.MachineMap:
                    // TryGetValue leaves value null when the key is absent, so callers get null
                    // for a missing key.
                    m_machineMap.TryGetValue(key, out value);
                    break;

                case ConfigurationSectionType.ScatterMap:
                    m_scatterMap.TryGetValue(key, out value);
                    break;

                case ConfigurationSectionType.FreespeenMap:
                    m_freespinMap.TryGetValue(key, out value);
                    break;

                case ConfigurationSectionType.PaytableMap:
                    m_paytableMap.TryGetValue(key, out value);
                    break;

                // Any other section type throws; bonus values can be read only through
                // BonusConfiguration.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            return value;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by callers affect later lookups.
        /// </summary>
        public Dictionary<string, string> PaytableConfiguration
        {
            get { return m_paytableMap; }
        }

        public Dictionary<string, string> BonusConfiguration
        {
            get { return m_bonusConfiguration; }
        }
    }
}
