using System;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Reflection;

namespace MinoTia.DllConfig
{
    /// <summary>
    /// Scope in which the configuration of the process (what ConfigurationManager and WCF read)
    /// comes from the config file of a dll instead of the host's; the host's comes back on Dispose.
    /// </summary>
    public class DllConfig : IDisposable
    {
        private static readonly FieldInfo configSystemField =
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic) ??
            typeof(ConfigurationManager).GetField("s_configSystem", BindingFlags.Static | BindingFlags.NonPublic);

        private readonly object previous;

        public DllConfig(string dllPath, string configFileName)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = Path.Combine(dllPath, configFileName);
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // Makes sure the host's configuration is set up before it is replaced
            ConfigurationManager.GetSection("appSettings");
            previous = configSystemField.GetValue(null);
            configSystemField.SetValue(null, new MappedConfigSystem(configuration));
        }

        public void Dispose()
        {
            configSystemField.SetValue(null, previous);
        }

        /// <summary>Config system answering from one mapped configuration file</summary>
        private class MappedConfigSystem : IInternalConfigSystem
        {
            private static readonly MethodInfo getRuntimeObject =
                typeof(ConfigurationSection).GetMethod("GetRuntimeObject", BindingFlags.Instance | BindingFlags.NonPublic);

            private readonly Configuration configuration;

            public MappedConfigSystem(Configuration configuration)
            {
                this.configuration = configuration;
            }

            public object GetSection(string configKey)
            {
                ConfigurationSection section = configuration.GetSection(configKey);
                return section == null ? null : getRuntimeObject.Invoke(section, null);
            }

            public void RefreshConfig(string sectionName)
            {
            }

            public bool SupportsUserConfig
            {
                get { return false; }
            }
        }
    }
}
