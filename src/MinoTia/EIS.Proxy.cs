using System.Collections.Generic;
using System.ServiceModel;
using MinoTia.EIS.Services;
using MinoTia.HL7.ITS.Extension.EIS;

namespace MinoTia.EIS.Proxy
{
    /// <summary>WCF client of the LinkAlgorithmAdministration service</summary>
    public class LinkAlgorithmManagementClient : ClientBase<ILinkAlgorithmManagement>, ILinkAlgorithmManagement
    {
        public LinkAlgorithmManagementClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public List<string> GetAllFunctions() { return Channel.GetAllFunctions(); }

        public void InsertFunction(string functionName) { Channel.InsertFunction(functionName); }

        public void DeleteFunction(string functionName) { Channel.DeleteFunction(functionName); }

        public List<LinkTrait> GetAllLinkTraits() { return Channel.GetAllLinkTraits(); }

        public LinkTrait GetLinkTrait(int linkTraitIdentifier) { return Channel.GetLinkTrait(linkTraitIdentifier); }

        public int AddTraitToLinkAlgorithm(LinkTrait linkTrait) { return Channel.AddTraitToLinkAlgorithm(linkTrait); }

        public void ModifyTraitFromLinkAlgorithm(LinkTrait linkTrait) { Channel.ModifyTraitFromLinkAlgorithm(linkTrait); }

        public void DeleteTraitFromLinkAlgorithm(int linkTraitIdentifier) { Channel.DeleteTraitFromLinkAlgorithm(linkTraitIdentifier); }

        public Dictionary<Entity, Entity> GetConflicts() { return Channel.GetConflicts(); }

        public void ResolveConflict(Entity existingEntity, Entity conflictingEntity, bool link)
        {
            Channel.ResolveConflict(existingEntity, conflictingEntity, link);
        }
    }

    /// <summary>WCF client of the QueryFunctions service</summary>
    public class QueryFunctionsProxy : ClientBase<IQueryFunctions>, IQueryFunctions
    {
        public QueryFunctionsProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public List<SupportDomain> ListSupportedDomains() { return Channel.ListSupportedDomains(); }

        public List<SupportedEntityClassifier> ListSupportedEntityTypesClassifiers(string entityTypeIdentifier)
        {
            return Channel.ListSupportedEntityTypesClassifiers(entityTypeIdentifier);
        }

        public List<SupportedTrait> ListTraitDefinitions(string traitIdentifier)
        {
            return Channel.ListTraitDefinitions(traitIdentifier);
        }
    }
}
