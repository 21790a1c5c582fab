/*
 * Fault detail contracts for the service's faults, each carrying one string that
 * DataContractSerializer writes under its member name.
 */
using System.Runtime.Serialization;

namespace MinoTia.EIS.FaultContracts
{
    /// <summary>
    /// With no Name or Namespace given, the contract name is the class name and the namespace
    /// follows from MinoTia.EIS.FaultContracts. Renaming or moving a class therefore changes what
    /// is matched on the wire.
    /// </summary>
    [DataContract]
    public class NullMethodeParameterOrNoValueStored
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class FunctionForMatchDoesNotExists
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class FunctionForMatchIsInUseByLinkAlgorithm
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class FunctionForMatchAlreadyExists
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class FunctionForMatchUnknown
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class LinkTraitDoesNotExists
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class LinkTraitAlreadyAssignedToEntityType
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class EntityTypeIdentifierDoesNotExist
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class TraitIdentifierDoesNotExist
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class TraitNotAssignedToEntityType
    {
        /// <summary>
        /// This member is lowercase, unlike the Message of the other classes, and data member names
        /// are case-sensitive.
        /// </summary>
        [DataMember] public string message { get; set; }
    }

    [DataContract]
    public class UnexpectedError
    {
        /// <summary>
        /// Carries Possible_cause in place of Message.
        /// </summary>
        [DataMember] public string Possible_cause { get; set; }
    }
}
