/*
 * Keeps a process-wide cache of match function names read from the remote service, and wraps the
 * service calls that insert or delete a match function. Every service call goes through
 * UtilLinkAlgorithm.client inside a DllConfig scope built from UtilLinkAlgorithm.DllPath and
 * ConfigFile. Failures are shown to the user with Util.Show and never rethrown. RefreshProxy drops
 * the cache, and callers check IsMatchLoaded and call LoadMatch to fill it again.
 */
#define DEBUG

using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ServiceModel;

using MinoTia.DllConfig;
using Common;
using MinoTia.EIS.FaultContracts;

namespace MMCLinkAlgorithm.LinkAlgorithm
{
    public class UtilMatch
    {
        /// <summary>
        /// Set to null by RefreshProxy, so Match can return null until a later LoadMatch call
        /// succeeds.
        /// </summary>
        static List<string> match = new List<string>();
        /// <summary>
        /// Becomes true only after GetAllFunctions returns without throwing.
        /// </summary>
        static bool isMatchLoaded = false;

        /// <summary>
        /// Clears the list and the flag, so the next IsMatchLoaded check sends callers back to
        /// LoadMatch.
        /// </summary>
        internal static void RefreshProxy() {
            match = null;
            isMatchLoaded = false;
        }

        public static List<string> Match {
            get { return match; }
        }

        public static bool IsMatchLoaded {
            get {
                return isMatchLoaded;
            }
        }

        /// <summary>
        /// Carica le funzioni di match presenti all'interno del sistema
        /// </summary>
        public static void LoadMatch()
        {
            // pulisce dalla collezione il dataset precedente
            if (IsMatchLoaded) {
                // Only a previously loaded list is replaced; if the service call below fails the
                // fresh empty list stays and the flag stays false, so the next check retries.
                match = new List<string>();
                isMatchLoaded = false;
            }
            using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    // If this call throws, match is left as it was: the fresh empty list when data
                    // had been loaded before, or null after RefreshProxy.
                    match = UtilLinkAlgorithm.client.GetAllFunctions();
                    isMatchLoaded = true;
                }
                catch (Exception e)
                {
                    Util.Show(e);
                }
            }
        }

        /// <summary>
        /// Returns true only when DeleteFunction completes. Each fault type shows its detail text;
        /// UnexpectedError shows Possible_cause instead of Message. The cached Match list is not
        /// updated here, so callers must reload it themselves.
        /// </summary>
        public static bool DeleteMatch(string match)
        {
            bool res = false;
            using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {

                try
                {
                    UtilLinkAlgorithm.client.DeleteFunction(match);
                    res = true;
                }
                catch (FaultException<NullMethodeParameterOrNoValueStored> f) {
                    Util.Show(f.Detail.Message);
                }

                catch (FaultException<FunctionForMatchDoesNotExists> f)
                {
                    Util.Show(f.Detail.Message);
                }
                catch (FaultException<FunctionForMatchIsInUseByLinkAlgorithm> f)
                {
                    Util.Show(f.Detail.Message);
                }
                catch (FaultException<UnexpectedError> f)
                {
                    Util.Show(f.Detail.Possible_cause);
                }
                catch (Exception e)
                {
                    Util.Show(e);
                }
            }
            return res;
        }

        /// <summary>
        /// Follows the same pattern as DeleteMatch but calls InsertFunction, and handles the
        /// already-exists fault in place of the in-use fault. The cached list is not changed.
        /// </summary>
        public static bool NewFunction(string match)
        {
            bool res = false;
            using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    UtilLinkAlgorithm.client.InsertFunction(match);
                    res = true;
                }
                catch (FaultException<NullMethodeParameterOrNoValueStored> f)
                {
                    Util.Show(f.Detail.Message);
                }
                catch (FaultException<FunctionForMatchDoesNotExists> f)
                {
                    Util.Show(f.Detail.Message);
                }
                catch (FaultException<FunctionForMatchAlreadyExists> f)
                {
                    Util.Show(f.Detail.Message);
                }
                catch (FaultException<UnexpectedError> f)
                {
                    Util.Show(f.Detail.Possible_cause);
                }
                catch (Exception e)
                {
                    Util.Show(e);
                }

            }
            return res;
        }
    }
}
