using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Common
{
    /// <summary>
    /// Helpers shared by the snap-ins: error messages for the administrator and the settings kept
    /// in the config file of the snap-in dll.
    /// </summary>
    public class Util
    {
        public static void Show(Exception exception)
        {
            Show(exception.Message);
        }

        public static void Show(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Writes an appSettings value into the config file of the dll.
        /// </summary>
        public static void SetConfigSetting(String key, String value, String dllPath, String dllFile)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(dllPath, dllFile));
            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Points the issuer address of every binding in the config file of the dll at the STS.
        /// </summary>
        public static void SetConfigSTS(String server, String port, String dllPath, String dllFile)
        {
            String configFile = Path.Combine(dllPath, dllFile + ".config");
            XmlDocument document = new XmlDocument();
            document.Load(configFile);
            XmlNodeList issuers = document.SelectNodes("/configuration/system.serviceModel/bindings//issuer[@address]");
            foreach (XmlElement issuer in issuers)
            {
                UriBuilder address = new UriBuilder(issuer.GetAttribute("address"));
                address.Host = server;
                address.Port = int.Parse(port);
                issuer.SetAttribute("address", address.Uri.ToString());
            }
            if (issuers.Count > 0)
                document.Save(configFile);
        }
    }
}
