/*
 * Keeps a static cache of entity type identifiers, supported domains and trait definitions, all
 * fetched through one shared query-service proxy. The proxy is built when the type is first used,
 * from the endpoint settings in UtilLinkAlgorithm. RefreshProxy disposes of the proxy, empties the
 * cache and builds a new proxy. LoadQueryCache fills the cache by calling LoadEntityTypes and then
 * LoadTraits, then marks the cache loaded. The read-only properties return the cached list objects
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Common;
using MinoTia.EIS.FaultContracts;
using MinoTia.EIS.Proxy;
using MinoTia.HL7.ITS.Extension.EIS;
using System.ServiceModel.Channels;
using MinoTia.EIS.Services;
using MinoTia.DllConfig;

namespace MMCLinkAlgorithm.LinkAlgorithm
{
    public class UtilQuery
    {
        /// <summary>
        /// Builds the proxy from the named endpoint configuration RuntimeQueryFunctions, addressed
        /// over http to the configured server and port under /QueryFunctions, with the configured
        /// DNS identity and no extra headers. Construction runs inside a DllConfig scope opened on
        /// this assembly's folder and config file.
        /// </summary>
        private static QueryFunctionsProxy loadQueryProxy()
        {
            using (DllConfig cfg = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                return new QueryFunctionsProxy("RuntimeQueryFunctions",
                    new EndpointAddress(new Uri("http://" + UtilLinkAlgorithm.ServiceEndpointServer + ":" +
                        UtilLinkAlgorithm.ServiceEndpointPort + "/QueryFunctions"), EndpointIdentity.CreateDnsIdentity(UtilLinkAlgorithm.DnsIdentity), new AddressHeaderCollection()));

            }
        }
        /// <summary>
        /// Created when the class is first used, so it reflects the endpoint settings at that
        /// moment; later setting changes reach it only through RefreshProxy.
        /// </summary>
        internal static QueryFunctionsProxy client = loadQueryProxy();
        private static List<String> entityTypes = new List<String>();
        private static List<SupportDomain> domains = new List<SupportDomain>();
        private static List<SupportedTrait> traits = new List<SupportedTrait>();
        private static Boolean isQueryCacheLoaded = false;

        public static void RefreshProxy()
        {
            entityTypes = new List<String>();
            domains = new List<SupportDomain>();
            // Unlike the other two lists, traits becomes null here, so Traits returns null until
            // LoadTraits succeeds.
            traits = null;
            isQueryCacheLoaded = false;
            // A faulted channel is aborted rather than closed, since Close on a faulted WCF
            // channel throws.
            if (client.State == CommunicationState.Faulted)
                client.Abort();
            else
                client.Close();
            client = loadQueryProxy();
        }

        #region public functions and properties
        public static List<String> EntityTypes
        {
            get { return entityTypes; }
        }
        public static List<SupportDomain> Domains
        {
            get { return domains; }
        }
        public static Boolean IsQueryCacheLoaded
        {
            get { return isQueryCacheLoaded; }
        }

        public static List<SupportedTrait> Traits
        {
            get { return traits; }
        }

        /// <summary>
        /// Entity types and domains load first, then traits. The flag is set even if a service call
        /// failed, because the load methods report errors through Util.Show instead of throwing.
        /// </summary>
        public static void LoadQueryCache()
        {
            LoadEntityTypes();
            LoadTraits();
            isQueryCacheLoaded = true;
        }

        public static void LoadEntityTypes()
        {
            // Once the cache has been loaded, a reload starts from fresh lists, so entity types
            // are not appended on top of the previous ones.
            if (isQueryCacheLoaded)
            {
                entityTypes = new List<string>();
                domains = new List<SupportDomain>();
            }

            using (DllConfig config = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    // A failed call leaves domains as it was and still lets the entity type load
                    // below run.
                    domains = client.ListSupportedDomains();
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
                try
                {
                    List<SupportedEntityClassifier> classifiers = client.ListSupportedEntityTypesClassifiers(null);
                    // Every classifier contributes the identifiers of all its entity types,
                    // flattened into one list; a null or empty result adds nothing.
                    if (classifiers != null && classifiers.Count > 0)
                    {
                        foreach (SupportedEntityClassifier classifier in classifiers)
                        {
                            foreach (SupportedEntityType type in classifier.SupportedEntityTypes)
                                entityTypes.Add(type.Identifier);
                        }
                    }
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
        }
        public static void LoadTraits()
        {
            if (isQueryCacheLoaded)
            {
                traits = new List<SupportedTrait>();
            }
            using (DllConfig config = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    // On failure, traits keeps its previous value, or the fresh empty list if the
                    // cache had been loaded.
                    traits = client.ListTraitDefinitions(null);
                }
                catch (Exception exp)
                {
                    Util.Show(exp);
                }
            }
        }
        #endregion
    }
}
