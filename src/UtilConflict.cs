using System;
using System.Collections.Generic;
using System.ServiceModel;
using Common;
using MinoTia.DllConfig;
using MinoTia.EIS.FaultContracts;
using MinoTia.HL7.ITS.Extension.EIS;

namespace MMCLinkAlgorithm
{
    /// <summary>
    /// Static cache of the conflicts found by the link algorithm (existing entity -> conflicting
    /// entity); loaded once and reset when the service connection changes.
    /// </summary>
    class UtilConflict
    {
        static Dictionary<Entity, Entity> conflicts = null;
        static bool isConflictListLoaded = false;

        internal static void RefreshProxy()
        {
            conflicts = null;
            isConflictListLoaded = false;
        }

        public static Dictionary<Entity, Entity> Conflicts
        {
            get { return conflicts; }
        }

        public static bool IsConflictListLoaded
        {
            get { return isConflictListLoaded; }
        }

        /// <summary>
        /// Loads the conflicts; on failure the error is shown and the flag stays false, so the next
        /// check retries.
        /// </summary>
        public static void LoadConflicts()
        {
            using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    conflicts = UtilLinkAlgorithm.client.GetConflicts();
                    isConflictListLoaded = true;
                }
                catch (Exception e)
                {
                    Util.Show(e);
                }
            }
        }

        /// <summary>
        /// Resolves a conflict: links the two records as one, or keeps them apart. True only when
        /// the service accepted it; every fault is shown to the user and reported as false.
        /// </summary>
        public static bool ResolveConflict(Entity existingEntity, Entity conflictingEntity, bool link)
        {
            bool res = false;
            using (DllConfig dllConfig = new DllConfig(UtilLinkAlgorithm.DllPath, UtilLinkAlgorithm.ConfigFile))
            {
                try
                {
                    UtilLinkAlgorithm.client.ResolveConflict(existingEntity, conflictingEntity, link);
                    res = true;
                }
                catch (FaultException<NullMethodeParameterOrNoValueStored> f)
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
