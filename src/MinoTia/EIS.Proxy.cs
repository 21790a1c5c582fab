/*
 * Runs each operation of the two WCF clients with no synchronization context. Every operation
 * method forwards to the matching operation on its channel through Service.Call. Service.Call
 * clears SynchronizationContext.Current for the calling thread while the operation runs, then puts
 * the saved context back. The constructors only pass their arguments on to ClientBase.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using MinoTia.EIS.Services;
using MinoTia.HL7.ITS.Extension.EIS;

namespace MinoTia.EIS.Proxy
{
    /// <summary>
    /// Makes the service calls with no synchronization context: under Mono a blocking WCF call made
    /// on a Windows Forms thread can wait for a completion that is posted to that same thread.
    /// </summary>
    internal static class Service
    {
        /// <summary>
        /// Saves the thread's current context, which may be null, and then clears it. It runs the
        /// call and restores the saved context in finally, so the context comes back even when the
        /// call throws. Any exception from the channel, such as a FaultException, then reaches the
        /// caller unchanged.
        /// </summary>
        internal static T Call<T>(Func<T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // SetSynchronizationContext acts on the current thread only, so other threads keep
            // their contexts during the call.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>
        /// A void operation reuses the generic overload by returning a dummy true, so both forms
        /// share one save-and-restore path.
        /// </summary>
        internal static void Call(Action call)
        {
            Call(() => { call(); return true; });
        }
    }

    /// <summary>WCF client of the LinkAlgorithmAdministration service</summary>
    public class LinkAlgorithmManagementClient : ClientBase<ILinkAlgorithmManagement>, ILinkAlgorithmManagement
    {
        /// <summary>
        /// The endpoint configuration name selects the binding and contract settings from the
        /// application configuration. remoteAddress replaces the address given there.
        /// </summary>
        public LinkAlgorithmManagementClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Channel is read inside the lambda, so a channel that opens on its first use also opens
        /// without the context.
        /// </summary>
        public List<string> GetAllFunctions() { return Service.Call(() => Channel.GetAllFunctions()); }

        public void InsertFunction(string functionName) { Service.Call(() => Channel.InsertFunction(functionName)); }

        public void DeleteFunction(string functionName) { Service.Call(() => Channel.DeleteFunction(functionName)); }

        public List<LinkTrait> GetAllLinkTraits() { return Service.Call(() => Channel.GetAllLinkTraits()); }

        public LinkTrait GetLinkTrait(int linkTraitIdentifier) { return Service.Call(() => Channel.GetLinkTrait(linkTraitIdentifier)); }

        public int AddTraitToLinkAlgorithm(LinkTrait linkTrait) { return Service.Call(() => Channel.AddTraitToLinkAlgorithm(linkTrait)); }

        public void ModifyTraitFromLinkAlgorithm(LinkTrait linkTrait) { Service.Call(() => Channel.ModifyTraitFromLinkAlgorithm(linkTrait)); }

        public void DeleteTraitFromLinkAlgorithm(int linkTraitIdentifier) { Service.Call(() => Channel.DeleteTraitFromLinkAlgorithm(linkTraitIdentifier)); }

        public Dictionary<Entity, Entity> GetConflicts() { return Service.Call(() => Channel.GetConflicts()); }

        public void ResolveConflict(Entity existingEntity, Entity conflictingEntity, bool link)
        {
            // The closure captures all three arguments, so the service gets link exactly as the
            // caller passed it.
            Service.Call(() => Channel.ResolveConflict(existingEntity, conflictingEntity, link));
        }
    }

    /// <summary>WCF client of the QueryFunctions service</summary>
    public class QueryFunctionsProxy : ClientBase<IQueryFunctions>, IQueryFunctions
    {
        public QueryFunctionsProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public List<SupportDomain> ListSupportedDomains() { return Service.Call(() => Channel.ListSupportedDomains()); }

        public List<SupportedEntityClassifier> ListSupportedEntityTypesClassifiers(string entityTypeIdentifier)
        {
            // entityTypeIdentifier is passed on unchanged, null included, and the service decides
            // what a null selects.
            return Service.Call(() => Channel.ListSupportedEntityTypesClassifiers(entityTypeIdentifier));
        }

        public List<SupportedTrait> ListTraitDefinitions(string traitIdentifier)
        {
            // traitIdentifier is passed on unchanged, null included, just as in
            // ListSupportedEntityTypesClassifiers.
            return Service.Call(() => Channel.ListTraitDefinitions(traitIdentifier));
        }
    }
}
