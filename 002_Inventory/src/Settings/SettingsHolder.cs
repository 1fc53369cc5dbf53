/*
 * Keeps settings as a string dictionary that is filled from an ISettingsStorage and written back
 * through it. The constructor links the storage to this holder and calls Reload. Get converts
 * stored text to the requested type, and when a key is missing or fails to convert it records the
 * default with Set. Set marks the holder updated only when a value changes, and Update saves only
 * in that case. UpdateFromXML merges settings from XML text, GetFullXml exports them, and
 * SaveSettingToFile writes a given dictionary to a fixed file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Globalization;

using System.Xml.XPath;
using System.Collections.Generic;

namespace Inventory.Settings
{

    public class SettingsHolder
    {
        
        public delegate void LogFunc(string msg);
        public LogFunc OnLog = null;
        public Dictionary<string, string> Settings;
        private readonly ISettingsStorage store;

        /// <summary>
        /// Gives one key=value pair per line, tab-indented after the first, for logging.
        /// </summary>
        public override string ToString()
        {
            return String.Join("\r\n\t\t", Settings.Keys.Select(k => k + "=" + Settings[k]));   
        }

        protected bool updated = false;
        public string XmlText = "";
        public SettingsHolder(LogFunc loggingFunction,ISettingsStorage store)
        {
            OnLog = loggingFunction;
            this.store = store;
            // SetHolder must come before any Store, because the storage reads this holder's
            // dictionary and logs through it.
            store.SetHolder(this);
            Reload();
        }
        
        public void Set(string name, object value)
        {
            // Doubles are written with the invariant culture, as Get reads them.
            var val = value is double ? ((double)value).ToString(NumberFormatInfo.InvariantInfo) : value.ToString();   
            if (Settings.ContainsKey(name))
            {
                // The comparison is on the text form, so setting the same value again does not
                // mark the holder updated.
                if (val != Settings[name])
                {
                    Settings[name] = val;
                    updated = true;
                }
            }
            else
            {
                Settings[name] = val;
                updated = true;
            }
                
        }

        public T Get<T>(string key, T @default)
        {

            if (Settings.ContainsKey(key))
            {
                try
                {
                    // Enum names are parsed case-sensitively, which matches the names that Set
                    // writes through ToString.
                    if (typeof(T).IsEnum)
                    {
                        return (T)Enum.Parse(typeof(T),Settings[key]);
                    }
                   // Doubles use the invariant culture, so '1.5' reads as 1.5 under any system
                   // culture.
                   if(typeof(double) == typeof(T)) return (T)Convert.ChangeType(Settings[key], typeof(T),NumberFormatInfo.InvariantInfo);
                   return (T)Convert.ChangeType(Settings[key], typeof(T));

                }
                catch
                {
                    // A value that fails to convert is overwritten with the default's text, which
                    // marks the holder updated so that the next Update saves it.
                    Set(key, @default);
                    return @default;
                }
            }
            else
            {
                Set(key,@default);
                return @default;
            }

        }


        public void Reload()
        {
            // The dictionary is replaced before loading, so after any load error the holder has no
            // settings and Get falls back to defaults.
            Settings = new Dictionary<string, string>();
            XmlTextReader reader = null;
            try
            {
                reader = store.Load();
                if (reader == null)
                {
                    OnLog("Error: Cannot load settings (file not found)");
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);

                XmlNodeList nodes = doc.GetElementsByTagName("SettingsData")[0].ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    // When element names repeat, the first one wins.
                    if(!Settings.ContainsKey(node.Name))
                    {
                        // An element with no children gives an empty string; otherwise the value
                        // is that of its first child, which is the text of a simple element.
                        var val = node.HasChildNodes ? node.FirstChild.Value : "";
                        Settings.Add(node.Name, val);
                    }
                }
                
                reader.Close();
                doc = null;
                OnLog("Settings Loaded");
            }
            catch (Exception e)
            {
                if (reader != null) reader.Close();
                OnLog("Error: Cannot load settings (" + e.Message + ")");
            }

        }

        public void Update()
        {
            if (updated)
            {
                store.Store();
            }
        }

        public void UpdateFromXML(string XMLData)
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(new StringReader(XMLData)) { XmlResolver = null };
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);
                
                // Each element goes through Set, so only new or changed keys mark the holder
                // updated, and keys absent from the XML are kept.
                XmlNodeList nodes = doc.GetElementsByTagName("SettingsData")[0].ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    var val = node.HasChildNodes ? node.FirstChild.Value :"";
                    Set(node.Name,val);
                }

                reader.Close();
                doc = null;
                OnLog("Settings Updatetd from XML");
                Update();
            }
            catch (Exception e)
            {
                if (reader != null) reader.Close();
                OnLog("Error: Cannot load settings from XML (" + e.Message + ")");
            }

        }

        public string GetFullXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement rootElement = doc.CreateElement("SettingsData");
                doc.AppendChild(rootElement);
                foreach (string key in Settings.Keys)
                {
                    XmlElement el = doc.CreateElement(key);
                    el.AppendChild(doc.CreateTextNode(Settings[key]));
                    rootElement.AppendChild(el);
                }
                // Returns the same SettingsData layout as one unindented string, which
                // UpdateFromXML can read back.
                return doc.OuterXml;
               
            }
            catch (Exception e)
            {
                OnLog("Error: Settings not transfered not(" + e.Message + ")");
                return "";
            }
        }

        /// <summary>
        /// Writes the given dictionary, not the holder's settings, to settings.xml in the current
        /// directory, and leaves the holder and its updated flag unchanged.
        /// </summary>
        public void SaveSettingToFile(Dictionary<string, string> values)
        {
            XmlWriter writer = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement rootElement = doc.CreateElement("SettingsData");
                doc.AppendChild(rootElement);
                foreach (string key in values.Keys)
                {
                    XmlElement el = doc.CreateElement(key);
                    el.AppendChild(doc.CreateTextNode(values[key]));
                    rootElement.AppendChild(el);
                }
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    NewLineChars = "\r\n",
                    Indent = true,
                    IndentChars = "    ",
                };
                using (var fs = new FileStream("settings.xml", FileMode.Create))
                {
                    writer = XmlWriter.Create(fs, settings);
                    doc.Save(writer);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                OnLog("Error: Settings not saved (" + e.Message + ")");
            }


        }
    }
}
