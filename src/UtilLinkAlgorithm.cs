/*
 * Holds the endpoint settings for the link algorithm services and a static proxy for the link
 * algorithm management service, and wraps that service's link trait calls. The settings are read
 * from this assembly's config file when the type is initialized, and the setters write changes
 * back to that file. Every link trait call runs inside a DllConfig scope and reports errors
 * through Util.Show. Failed calls return false, -1 or null instead of throwing. RefreshProxies
 * rebuilds this proxy and the proxies of UtilMatch, UtilQuery and UtilConflict.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using Common;
using MinoTia.EIS.FaultContracts;
using MinoTia.HL7.ITS.Extension.EIS;
using MinoTia.EIS.Proxy;
using System.ServiceModel.Channels;
using MinoTia.DllConfig;


namespace MMCLinkAlgorithm
{
    class UtilLinkAlgorithm
    {
        public const String DllFile = "MMCLinkAlgorithm.dll";
        /// <summary>
        /// Cache filled by LoadLinkTraits; it is null before the first successful load and again
        /// after RefreshProxy.
        /// </summary>
        public static List<LinkTrait> LinkTraits = null;
        private static Boolean isLinkTraitLoaded = false;

        /// <summary>
        /// Static initializers run in textual order, so these settings are read before the client
        /// field below, whose construction uses the server, port and DNS identity. Moving client
        /// above them would build it before the settings are read.
        /// </summary>
        private static String serviceEndpointServer = GetConfigSetting("ServiceEndpointServer", DllPath, DllFile);
        private static String serviceEndpointPort = GetConfigSetting("ServiceEndpointPort", DllPath, DllFile);

        private static String stsServer = GetConfigSetting("STSServer", DllPath, DllFile);
        private static String stsPort = GetConfigSetting("STSPort", DllPath, DllFile);

        private static String dnsIdentity = GetConfigSetting("DNSIdentity", DllPath, DllFile);
        private static String serviceName = GetConfigSetting("AdministeredService", DllPath, DllFile);

        /// <summary>
        /// client of the web service
        /// </summary>
        public static LinkAlgorithmManagementClient client = loadLamClient();

        /// <summary>
        /// The assembly file name plus .config, the file name .NET uses for an assembly's
        /// configuration.
        /// </summary>
        public static String ConfigFile
        {
            get
            {
                return DllFile + ".config";
            }
        }
        /// <summary>
        /// Folder of the loaded assembly, used both for the DllConfig scopes and for locating the
        /// config file.
        /// </summary>
        public static String DllPath
        {
            get
            {
                return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static String ServiceEndpoint
        {
            get
            {
                // Combines the server, the port and the AdministeredService name; loadLamClient
                // does not use this property and builds its own address with a fixed path.
                return "http://" + serviceEndpointServer + ":" + serviceEndpointPort + "/" + serviceName;
            }
        }
       
        public static String ServiceEndpointServer
        {
            get { return serviceEndpointServer; }
            set
            {
                // A null value is ignored; otherwise the field and the config file are both
                // updated. Existing proxies keep their old address until RefreshProxies runs.
                if (value != null)
                {
                    serviceEndpointServer = value;
                    Util.SetConfigSetting("ServiceEndpointServer", value, DllPath, DllFile);
                }
            }
        }
        public static String ServiceEndpointPort
        {
            get
            {
                return serviceEndpointPort;
            }
            set
            {
                if (value != null)
                {
                    serviceEndpointPort = value;
                    Util.SetConfigSetting("ServiceEndpointPort", value, DllPath, DllFile);
                }
            }
        }
        public static String STSServer
        {
            get { return stsServer; }
            set
            {
                // Same rule as the endpoint setters: null is ignored, and any other value is
                // stored and written to the config file.
                if (value != null)
                {
                    stsServer = value;
                    Util.SetConfigSetting("STSServer", value, DllPath, DllFile);
                }
            }
        }
        public static String STSPort
        {
            get { return stsPort; }
            set
            {
                if (value != null)
                {
                    stsPort = value;
                    Util.SetConfigSetting("STSPort", value, DllPath, DllFile);
                }
            }
        }
        public static String DnsIdentity
        {
            // Read-only; the value stays as it was read from config when the type was initialized.
            get { return dnsIdentity; }
        }
        private static LinkAlgorithmManagementClient loadLamClient()
        {
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                // Uses the named endpoint configuration RuntimeLinkAlgorithmManagement and the
                // fixed path /LinkAlgorithmAdministration/win on the configured server and port,
                // with the configured DNS identity.
                return new LinkAlgorithmManagementClient("RuntimeLinkAlgorithmManagement",
                    new EndpointAddress(new Uri("http://" + serviceEndpointServer + ":" + serviceEndpointPort + "/LinkAlgorithmAdministration/win"), EndpointIdentity.CreateDnsIdentity(dnsIdentity), new AddressHeaderCollection()));
            }
        }

        #region settings
        public static String GetConfigSetting(String key, String DllPath, String DllFile)
        {
            // Opens the configuration that belongs to the file at DllPath plus DllFile. A missing
            // key makes Settings[key] null, so reading Value throws. Because the static fields
            // call this method during type initialization, such a throw makes the whole class fail
            // to initialize.
            System.Configuration.Configuration accesConfig = ConfigurationManager.OpenExeConfiguration(DllPath + "\\" + DllFile);
            return accesConfig.AppSettings.Settings[key].Value;
        }
        #endregion

        /// <summary>
        /// Closes the old proxy (aborts it when a failed call left it faulted) before replacing it
        /// and drops the cached link traits, so the next load goes to the new endpoint.
        /// </summary>
        public static void RefreshProxy()
        {
            if (client.State == CommunicationState.Faulted)
                client.Abort();
            else
                client.Close();
            client = loadLamClient();
            // Clearing the flag and the cache means a caller that checks IsLinkTraitLoaded loads
            // the traits again through the new client.
            isLinkTraitLoaded = false;
            LinkTraits = null;
        }
        
        internal static void RefreshProxies()
        {
            // This proxy is rebuilt first, then RefreshProxy is called on UtilMatch, UtilQuery and
            // UtilConflict in that order; UtilQuery's rebuild reads the current server and port.
            RefreshProxy();
            LinkAlgorithm.UtilMatch.RefreshProxy();
            LinkAlgorithm.UtilQuery.RefreshProxy();
            UtilConflict.RefreshProxy();
        }

        #region public methods
        public static Boolean IsLinkTraitLoaded
        {
            get { return isLinkTraitLoaded; }
        }
        public static void LoadLinkTraits()
        {
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                try
                {
                    // The flag is set only when the call succeeds; on failure, LinkTraits and the
                    // flag keep their previous values.
                    LinkTraits = client.GetAllLinkTraits();
                    isLinkTraitLoaded = true;
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
        }
        public static Boolean DeleteLinkTrait(int linkTraitIdentifier)
        {
            // Becomes true only when the service call returns without an exception.
            Boolean bResult = false;
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                try
                {
                    client.DeleteTraitFromLinkAlgorithm(linkTraitIdentifier);
                    bResult = true;
                }
                catch (FaultException<LinkTraitDoesNotExists> exp)
                {
                    // The typed fault catches come before the general Exception catch, as C#
                    // requires. Known faults show their detail text, and UnexpectedError shows its
                    // possible cause.
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<UnexpectedError> exp)
                {
                    Util.Show(exp.Detail.Possible_cause);
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
            return bResult;
        }
        public static Boolean ModifyLinkTrait(LinkTrait linkTrait)
        {
            // Any of the eight listed service faults, or any other exception, is shown and leaves
            // the result false.
            Boolean bResult = false;
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                try
                {
                    client.ModifyTraitFromLinkAlgorithm(linkTrait);
                    bResult = true;
                }
                catch (FaultException<NullMethodeParameterOrNoValueStored> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<LinkTraitAlreadyAssignedToEntityType> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<FunctionForMatchUnknown> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<UnexpectedError> exp)
                {
                    Util.Show(exp.Detail.Possible_cause);
                }
                catch (FaultException<EntityTypeIdentifierDoesNotExist> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<TraitIdentifierDoesNotExist> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<TraitNotAssignedToEntityType> exp)
                {
                    // This fault's detail exposes its text through a lowercase message member.
                    Util.Show(exp.Detail.message);
                }
                catch (FaultException<LinkTraitDoesNotExists> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
            return bResult;
        }
        public static int NewLinkTrait(LinkTrait linkTrait)
        {
            // A result of -1 means failure; otherwise it holds the identifier returned by the
            // service.
            int newId = -1;
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                try
                {
                    newId = client.AddTraitToLinkAlgorithm(linkTrait);
                }
                catch (FaultException<LinkTraitAlreadyAssignedToEntityType> exp)
                {
                    // For this fault the exception's own Message is shown, not its detail.
                    Util.Show(exp.Message);
                }
                catch (FaultException<FunctionForMatchUnknown> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<UnexpectedError> exp)
                {
                    Util.Show(exp.Detail.Possible_cause);
                }
                catch (FaultException<EntityTypeIdentifierDoesNotExist> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<TraitIdentifierDoesNotExist> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<NullMethodeParameterOrNoValueStored> exp)
                {
                    Util.Show(exp.Detail.Message);
                }
                catch (FaultException<TraitNotAssignedToEntityType> exp)
                {
                    Util.Show(exp.Detail.message);
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
            return newId;
        }
        public static LinkTrait GetLinkTrait(int linkTraitId)
        {
            // Stays null when the call throws, after the error has been shown.
            LinkTrait linkTrait = null;
            using (DllConfig cfg = new DllConfig(DllPath, ConfigFile))
            {
                try
                {
                    linkTrait = client.GetLinkTrait(linkTraitId);
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
            return linkTrait;
        }
        #endregion
    }
}
