/*
 * Holds the application settings in static properties that are loaded from, and saved back to, the
 * executable's appSettings section; Load must run before DBService.Init reads ConnStr.
 */
using System;

namespace IxviNo
{
    class AppOptions
    {
        public static string ConnStr { get; set; }
        public static string Port { get; set; }
        public static int Baud { get; set; }
        public static int ApiPort { get; set; }
        public static string ApiIp { get; set; }

        public static void Load()
        {
            var cg = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            ConnStr = cg.AppSettings.Settings["ConnStr"].Value;
            Port = cg.AppSettings.Settings["Port"].Value;
            // Every key must exist, or reading .Value on the missing element throws, and ApiPort
            // and Baud must parse as integers.
            ApiPort = Int32.Parse(cg.AppSettings.Settings["ApiPort"].Value);
            Baud = Int32.Parse(cg.AppSettings.Settings["Baud"].Value);
            ApiIp = cg.AppSettings.Settings["ApiIp"].Value;
        }
        public static void Save()
        {
            var cg = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            cg.AppSettings.Settings["ConnStr"].Value = ConnStr;
            cg.AppSettings.Settings["Port"].Value = Port;
            cg.AppSettings.Settings["ApiPort"].Value = ApiPort.ToString();
            cg.AppSettings.Settings["Baud"].Value = Baud.ToString();
            cg.AppSettings.Settings["ApiIp"].Value = ApiIp;
            // Only keys that already exist are overwritten, and the whole configuration file is
            // written back.
            cg.Save();
        }
    }
}
