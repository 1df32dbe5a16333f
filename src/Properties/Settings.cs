// The add-in's user-scoped connection settings (read and written by Config).
using System.Configuration;
using System.Xml;

namespace RestExcelAddIn.Properties
{
    /// <summary>
    /// Every property below is read and written through the provider class that follows, not
    /// through the default local file provider.
    /// </summary>
    [SettingsProvider(typeof(UserConfigSettingsProvider))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that property access from several threads is
        /// locked.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("localhost")]
        public string Server { get => (string)this[nameof(Server)]; set => this[nameof(Server)] = value; }

        /// <summary>
        /// Default strings are converted to the property's type, so "18081" becomes the int 18081;
        /// a default applies whenever the provider returns no stored value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("18081")]
        public int Port { get => (int)this[nameof(Port)]; set => this[nameof(Port)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyHost { get => (string)this[nameof(ProxyHost)]; set => this[nameof(ProxyHost)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ProxyPort { get => (int)this[nameof(ProxyPort)]; set => this[nameof(ProxyPort)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string User { get => (string)this[nameof(User)]; set => this[nameof(User)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SchemeHttps { get => (bool)this[nameof(SchemeHttps)]; set => this[nameof(SchemeHttps)] = value; }
    }

    /// <summary>
    /// Keeps user settings in the per-user config file that ConfigurationManager names for the
    /// program, the file Config backs up (Mono's own provider writes to another path).
    /// </summary>
    internal sealed class UserConfigSettingsProvider : SettingsProvider
    {
        private const string GroupName = "userSettings";

        public override string ApplicationName { get; set; } = "RestExcelAddIn";

        /// <summary>
        /// ProviderBase.Initialize rejects a null name, so the class name is given in its place.
        /// </summary>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
            => base.Initialize(name ?? nameof(UserConfigSettingsProvider), config);

        private static Configuration Open() => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
        {
            // context["GroupName"] is the settings class's full name, used as the section name
            // under userSettings; a file without that group or section gives null, and every
            // property then keeps its default.
            var section = Open().GetSectionGroup(GroupName)?.Sections[(string)context["GroupName"]] as ClientSettingsSection;
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in properties)
            {
                var value = new SettingsPropertyValue(property);
                SettingElement element = section?.Settings.Get(property.Name);
                // Only the stored text is handed on, and the base class converts it to the
                // property type; a property absent from the file keeps a null SerializedValue and
                // takes its default.
                if (element != null)
                    value.SerializedValue = element.Value.ValueXml.InnerText;
                // Values that were just read are not counted as changes.
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
        {
            Configuration cfg = Open();
            // On a first save the file may lack both the group and the section, so each is created
            // here when missing.
            if (!(cfg.GetSectionGroup(GroupName) is UserSettingsGroup group))
                cfg.SectionGroups.Add(GroupName, group = new UserSettingsGroup());
            string sectionName = (string)context["GroupName"];
            if (!(group.Sections[sectionName] is ClientSettingsSection section))
                group.Sections.Add(sectionName, section = new ClientSettingsSection());

            // This document serves only to create the value elements.
            var doc = new XmlDocument();
            foreach (SettingsPropertyValue value in values)
            {
                SettingElement element = section.Settings.Get(value.Name);
                if (element == null)
                    section.Settings.Add(element = new SettingElement(value.Name, SettingsSerializeAs.String));
                XmlElement xml = doc.CreateElement("value");
                // A value that did not serialize to a string is stored as empty text.
                xml.InnerText = value.SerializedValue as string ?? "";
                element.Value.ValueXml = xml;
            }
            // ForceSave makes Save(Modified) write this section whether or not the configuration
            // system counts it as modified.
            section.SectionInformation.ForceSave = true;
            cfg.Save(ConfigurationSaveMode.Modified);
        }
    }
}
