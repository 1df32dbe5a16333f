// The add-in's user-scoped connection settings (read and written by Config).
using System.Configuration;

namespace RestExcelAddIn.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("localhost")]
        public string Server { get => (string)this[nameof(Server)]; set => this[nameof(Server)] = value; }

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
}
