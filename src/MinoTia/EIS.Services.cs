/*
 * Declares the WCF contracts of the EIS service: ILinkAlgorithmManagement edits match functions
 * and link algorithm conditions and settles conflicts, and IQueryFunctions reads the domains,
 * entity types and traits the service supports. Each operation lists in FaultContract the typed
 * faults it may return, which reach a client as FaultException of that type. UtilConflict catches
 * the NullMethodeParameterOrNoValueStored and UnexpectedError faults of ResolveConflict and shows
 * their detail to the user.
 */
using System.Collections.Generic;
using System.ServiceModel;
using MinoTia.EIS.FaultContracts;
using MinoTia.HL7.ITS.Extension.EIS;

namespace MinoTia.EIS.Services
{
    /// <summary>Administration of the link algorithm (LinkAlgorithmAdministration/win)</summary>
    [ServiceContract]
    public interface ILinkAlgorithmManagement
    {
        /// <summary>Names of the match functions registered for the link algorithm</summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        List<string> GetAllFunctions();

        /// <summary>
        /// Adds a match function by name; a refusal comes back as one of the listed faults, such as
        /// FunctionForMatchAlreadyExists for a name already registered.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(FunctionForMatchDoesNotExists))]
        [FaultContract(typeof(FunctionForMatchAlreadyExists))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertFunction(string functionName);

        /// <summary>
        /// Removes a match function by name; FunctionForMatchIsInUseByLinkAlgorithm is declared for
        /// a function that conditions still refer to.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(FunctionForMatchDoesNotExists))]
        [FaultContract(typeof(FunctionForMatchIsInUseByLinkAlgorithm))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteFunction(string functionName);

        /// <summary>
        /// Returns the conditions of the link algorithm as LinkTrait records; UnexpectedError is
        /// the only declared fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        List<LinkTrait> GetAllLinkTraits();

        /// <summary>
        /// Reads one condition by its LinkTraitIdentifier; an unknown identifier gives
        /// LinkTraitDoesNotExists.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LinkTraitDoesNotExists))]
        [FaultContract(typeof(UnexpectedError))]
        LinkTrait GetLinkTrait(int linkTraitIdentifier);

        /// <summary>Adds a condition and returns its new identifier</summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(LinkTraitAlreadyAssignedToEntityType))]
        [FaultContract(typeof(FunctionForMatchUnknown))]
        [FaultContract(typeof(EntityTypeIdentifierDoesNotExist))]
        [FaultContract(typeof(TraitIdentifierDoesNotExist))]
        [FaultContract(typeof(TraitNotAssignedToEntityType))]
        [FaultContract(typeof(UnexpectedError))]
        int AddTraitToLinkAlgorithm(LinkTrait linkTrait);

        /// <summary>
        /// Declares the faults of AddTraitToLinkAlgorithm plus LinkTraitDoesNotExists, so an edit
        /// is checked like an insert and also needs an existing condition.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(LinkTraitAlreadyAssignedToEntityType))]
        [FaultContract(typeof(FunctionForMatchUnknown))]
        [FaultContract(typeof(EntityTypeIdentifierDoesNotExist))]
        [FaultContract(typeof(TraitIdentifierDoesNotExist))]
        [FaultContract(typeof(TraitNotAssignedToEntityType))]
        [FaultContract(typeof(LinkTraitDoesNotExists))]
        [FaultContract(typeof(UnexpectedError))]
        void ModifyTraitFromLinkAlgorithm(LinkTrait linkTrait);

        /// <summary>
        /// Deletes the condition with this identifier; an unknown one gives LinkTraitDoesNotExists.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LinkTraitDoesNotExists))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteTraitFromLinkAlgorithm(int linkTraitIdentifier);

        /// <summary>Conflicts found by the link algorithm: existing entity -> conflicting entity</summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        Dictionary<Entity, Entity> GetConflicts();

        /// <summary>Links the two records as one, or keeps them apart, and drops the conflict</summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedError))]
        void ResolveConflict(Entity existingEntity, Entity conflictingEntity, bool link);
    }

    /// <summary>Queries on the definitions of the EIS service (QueryFunctions)</summary>
    [ServiceContract]
    public interface IQueryFunctions
    {
        /// <summary>
        /// Lists the supported domains, each a SupportDomain carrying its Identifier.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        List<SupportDomain> ListSupportedDomains();

        /// <summary>Classifiers holding the entity type given, or all with null</summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        List<SupportedEntityClassifier> ListSupportedEntityTypesClassifiers(string entityTypeIdentifier);

        /// <summary>Definition of the trait given, or of all with null</summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        List<SupportedTrait> ListTraitDefinitions(string traitIdentifier);
    }
}
