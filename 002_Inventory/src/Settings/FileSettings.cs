/*
 * Stores settings in an XML file. Load opens a reader on the file with external resource
 * resolution turned off. Store writes the holder's dictionary as one indented element per key
 * under a SettingsData root. SetHolder must be called before Store, as the SettingsHolder
 * constructor does.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using System.Windows;

namespace Inventory.Settings
{
    public class FileSettings : ISettingsStorage
    {
        private SettingsHolder settingsholder;
        protected string file = "";
        public FileSettings(string fileName)
        {
            file = fileName;
        }

        public void SetHolder(SettingsHolder settingsholder)
        {
            this.settingsholder = settingsholder;
        }
        
        public XmlTextReader Load()
        {
            return new XmlTextReader(file) { XmlResolver = null };

        }

        public void Store()
        {
            XmlWriter writer = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement rootElement = doc.CreateElement("SettingsData");
                doc.AppendChild(rootElement);
                foreach (string key in settingsholder.Settings.Keys)
                {
                    // Keys become element names, so a key that is not a valid XML name makes
                    // CreateElement throw, and the save is logged as an error.
                    XmlElement el = doc.CreateElement(key);
                    el.AppendChild(doc.CreateTextNode(settingsholder.Settings[key]));
                    rootElement.AppendChild(el);
                }
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    NewLineChars = "\r\n",
                    Indent = true,
                    IndentChars = "    ",
                };
                // FileMode.Create truncates an existing file, so the file is replaced, not merged.
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    writer = XmlWriter.Create(fs, settings);

                    doc.Save(writer);
                    fs.Close();
                }
                settingsholder.OnLog("Settings saved");
            }
            catch (Exception e)
            {
                settingsholder.OnLog("Error: Settings not saved (" + e.Message + ")");
            }
        }
    }
}
