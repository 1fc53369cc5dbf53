/*
 * Contract for persisting a SettingsHolder: attach it, store it, load XML.
 */
using System.Xml;

namespace Inventory.Settings
{
    public interface ISettingsStorage
    {
        void SetHolder(SettingsHolder settingsholder);
        void Store();
        XmlTextReader Load();
    }
}
