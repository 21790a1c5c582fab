using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MinoTia.HL7.ITS.Extension.EIS
{
    /// <summary>A condition of the link algorithm of an entity type</summary>
    [DataContract]
    public class LinkTrait
    {
        [DataMember] public int LinkTraitIdentifier { get; set; }
        [DataMember] public string TraitIdentifier { get; set; }
        [DataMember] public string Detail { get; set; }
        [DataMember] public string Match { get; set; }
        [DataMember] public string EntityTypeIdentifier { get; set; }
        /// <summary>LINK or CONFLICT</summary>
        [DataMember] public string LinkType { get; set; }
        /// <summary>AND or OR</summary>
        [DataMember] public string ConditionOperator { get; set; }
    }

    /// <summary>HL7 coded simple value</summary>
    [DataContract]
    public class CS
    {
        [DataMember] public string code { get; set; }
    }

    /// <summary>Definition of a trait: its identifier and HL7 data type</summary>
    [DataContract]
    public class TraitDefinition
    {
        [DataMember] public string Identifier { get; set; }
        [DataMember] public CS DataType { get; set; }
    }

    [DataContract]
    public class AssignedEntityTypeAndDomain
    {
        [DataMember] public string EntityTypeIdentifier { get; set; }
    }

    /// <summary>A trait the service supports and the entity types it is assigned to</summary>
    [DataContract]
    public class SupportedTrait
    {
        [DataMember] public TraitDefinition trait { get; set; }
        [DataMember] public List<AssignedEntityTypeAndDomain> AssignedEntityTypes { get; set; }
    }

    [DataContract]
    public class SupportedEntityType
    {
        [DataMember] public string Identifier { get; set; }
    }

    [DataContract]
    public class SupportedEntityClassifier
    {
        [DataMember] public List<SupportedEntityType> SupportedEntityTypes { get; set; }
    }

    [DataContract]
    public class SupportDomain
    {
        [DataMember] public string Identifier { get; set; }
    }

    /// <summary>Value of a trait of an entity</summary>
    [DataContract]
    public class EntityTrait
    {
        [DataMember] public string TraitIdentifier { get; set; }
        [DataMember] public string Value { get; set; }
    }

    /// <summary>A record of a domain</summary>
    [DataContract]
    public class Entity
    {
        [DataMember] public string EntityTypeIdentifier { get; set; }
        [DataMember] public string DomainIdentifier { get; set; }
        [DataMember] public string Identifier { get; set; }
        [DataMember] public List<EntityTrait> Traits { get; set; }
    }
}
