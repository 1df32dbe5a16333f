/*
 * Holds the connection settings as a process-wide singleton, built once when the class is first
 * used. On construction it reconciles the per-user config file with a backup copy under the common
 * application data folder: an existing backup overwrites the config, otherwise an existing config
 * is copied to the backup. The static properties edit in-memory fields only. Save writes the
 * persisted ones to Settings and refreshes the backup, and Load reads them back. GetConnection
 * builds REST connections from these values, giving each a rising number.
 */
using RestExcelAddIn.Properties;
using RestExcelAddIn.RESTConn;
using SimpleLogger;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public sealed class Config
    {
        /// <summary>
        /// Static initializers run in textual order, so settings must come before instance; the
        /// constructor calls settings.Reload and _Load and would otherwise find it null.
        /// </summary>
        private readonly static Settings settings = Settings.Default;
        private readonly static Config instance = new Config();

        private static string appName = "YOUR_APP_NAME";
        private static string keyStr = "YOUR_APP_KEY";

        /// <summary>
        /// Fixed at 1000; PageSize has no setter.
        /// </summary>
        private static int pageSize = 1000;

        private static string appdomain;
        private static string version;
        private static string datadir;
        private static string backuppath;
        private static string configpath;

        private string host;
        private int port;
        private string proxyHost;
        private int proxyPort;
        private string user;
        private bool schemeHttps;
        /// <summary>
        /// Never written to Settings by Save, so the password lives only in memory for the process.
        /// </summary>
        private string password;
        private bool keepAlive = true;
        private bool pipelined = true;
        private Version protocolVersion = HttpVersion.Version11;
        private RestExcelLang lang;
        /// <summary>
        /// Numbers the next connection: GetConnection hands it out and increments it, and
        /// ClearConnPk resets it to 1.
        /// </summary>
        private int connPk = 1;
        private int taskPk = 1;

        private Config()
        {
            // Keeps the friendly name up to its first dot, e.g. "Foo.vsto" becomes "Foo".
            appdomain = System.AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
            version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            datadir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Galbemex" + @"\" + appdomain;
            backuppath = datadir + @"\" + "Conf" + @"\" + "user.config";

            // PerUserRoamingAndLocal yields the local per-user file that Settings reads and
            // writes, so the copies below act on the same file Settings uses.
            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            configpath = cfg.FilePath;

            try
            {
                // The backup takes priority. It is copied over the config, creating the config
                // folder if missing, and Reload then makes Settings pick up the copied values
                // before _Load reads them. If only the config exists it becomes the backup, and if
                // neither exists nothing is copied.
                if (File.Exists(backuppath))
                {
                    string folder = Path.GetDirectoryName(configpath);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    File.Copy(backuppath, configpath, true);
                    settings.Reload();
                }
                else if (File.Exists(configpath))
                {
                    cfg.SaveAs(backuppath);
                }
            }
            catch (Exception e)
            {
                // A copy failure is only shown to the user; _Load still runs with whatever
                // Settings holds.
                MessageBox.Show(e.Message);
            }

            _Load();
        }

        /// <summary>
        /// Copies just the six persisted values; password, keep-alive, pipelining and protocol
        /// version are left as they are.
        /// </summary>
        private void _Load()
        {
            host = settings.Server;
            port = settings.Port;
            proxyHost = settings.ProxyHost;
            proxyPort = settings.ProxyPort;
            user = settings.User;
            schemeHttps = settings.SchemeHttps;
        }

        /// <summary>
        /// Overwrites unsaved property changes with the values currently held by Settings.
        /// </summary>
        public static void Load()
        {
            instance._Load();
        }

        /// <summary>
        /// RestConn.ClearPool runs before the new values are stored. If the backup copy fails it is
        /// only logged, and the older backup remains, so it will overwrite the saved config at the
        /// next start.
        /// </summary>
        public static void Save()
        {
            RestConn.ClearPool();

            settings.Server = instance.host;
            settings.Port = instance.port;
            settings.ProxyHost = instance.proxyHost;
            settings.ProxyPort = instance.proxyPort;
            settings.User = instance.user;
            settings.SchemeHttps = instance.schemeHttps;
            settings.Save();

            try
            {
                string folder = Path.GetDirectoryName(backuppath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.Copy(configpath, backuppath, true);
            }
            catch (Exception e)
            {
                SimpleLog.Log(e);
            }
        }

        public static string Host
        {
            get => instance.host;
            set => instance.host = value;
        }

        public static int Port
        {
            get => instance.port;
            set => instance.port = value;
        }

        public static string ProxyHost
        {
            get => instance.proxyHost;
            set => instance.proxyHost = value;
        }

        public static int ProxyPort
        {
            get => instance.proxyPort;
            set => instance.proxyPort = value;
        }

        public static string User
        {
            get => instance.user;
            set => instance.user = value;
        }

        public static bool SchemeHttps
        {
            get => instance.schemeHttps;
            set => instance.schemeHttps = value;
        }

        public static string Password
        {
            get => instance.password;
            set => instance.password = value;
        }

        public static bool KeepAlive
        {
            get => instance.keepAlive;
            set => instance.keepAlive = value;
        }

        public static bool Pipelined
        {
            get => instance.pipelined;
            set => instance.pipelined = value;
        }

        public static Version ProtocolVersion
        {
            get => instance.protocolVersion;
            set => instance.protocolVersion = value;
        }

        public static string URI => new UriBuilder(SchemeHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, Host, Port, "rest").ToString();

        /// <summary>
        /// The proxy always comes from the stored config, even when host, port and user are passed
        /// in. E.g. after ClearConnPk the first connection gets connPk 1 and the next gets 2.
        /// </summary>
        public static RestConn GetConnection(string host, int port, string userName, string password, bool schemeHttps)
        {
            var auth = new RESTJalvodexAppAuth(userName, password, appName, keyStr);
            var conn = new RestConn(host, port, auth, schemeHttps);
            conn.SetProxy(instance.proxyHost, instance.proxyPort);
            conn.connPk = instance.connPk++;
            return conn;
        }

        public static RestConn GetConnection()
        {
            return GetConnection(Host, Port, User, Password, SchemeHttps);
        }

        public static void ClearConnPk()
        {
            instance.connPk = 1;
        }

        public static RestExcelLang Lang
        {
            get => instance.lang;
            set => instance.lang = value;
        }

        public static void SetCurrentUICulture()
        {
            // Only LV selects the Latvian culture; every other language uses the invariant
            // culture.
            var culture = instance.lang == RestExcelLang.Latvian ? CultureInfo.GetCultureInfo("lv-LV") : CultureInfo.InvariantCulture;
            if (Thread.CurrentThread.CurrentUICulture != culture)
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        public static int PageSize => pageSize;

        /// <summary>
        /// Each read increments the counter, so reading it twice yields two different numbers.
        /// </summary>
        public static int TaskPk => instance.taskPk++;

        public static string AppDomain => appdomain;

        public static string Version => version;

        public static string DataDir => datadir;
    }
}
