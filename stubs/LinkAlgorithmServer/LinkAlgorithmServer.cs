// Small working replacement for the EIS server's two services, LinkAlgorithmAdministration/win
// (ILinkAlgorithmManagement) and QueryFunctions (IQueryFunctions), for running and testing the
// snap-in here; it is not the real server. A WCF ServiceHost on localhost (basicHttpBinding)
// serves in-memory data loaded from seed.txt beside the exe, enforces the rules behind every
// fault the snap-in catches and prints each change it makes. Nothing is saved.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MinoTia.EIS.FaultContracts;
using MinoTia.EIS.Services;
using MinoTia.HL7.ITS.Extension.EIS;

namespace LinkAlgorithmServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LinkAlgorithmService : ILinkAlgorithmManagement, IQueryFunctions
    {
        private class TraitDef
        {
            public string Identifier;
            public string DataType;
            public List<string> EntityTypes;
        }

        private List<List<string>> classifiers = new List<List<string>>();
        private List<string> domains = new List<string>();
        private List<TraitDef> traits = new List<TraitDef>();
        private List<string> implemented = new List<string>();
        private List<string> registered = new List<string>();
        private List<LinkTrait> linkTraits = new List<LinkTrait>();
        private List<Entity> entities = new List<Entity>();
        private List<Entity[]> conflicts = new List<Entity[]>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 11000;
            string dir = Path.GetDirectoryName(typeof(LinkAlgorithmService).Assembly.Location);
            Start(port, Path.Combine(dir, "seed.txt"));
            Console.WriteLine("LinkAlgorithmServer listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the two services on a new instance loaded from the seed file; the caller closes the host</summary>
        public static ServiceHost Start(int port, string seedFile)
        {
            LinkAlgorithmService service = new LinkAlgorithmService();
            service.Load(seedFile);
            ServiceHost host = new ServiceHost(service, new Uri("http://localhost:" + port + "/"));
            host.AddServiceEndpoint(typeof(ILinkAlgorithmManagement), new BasicHttpBinding(), "LinkAlgorithmAdministration/win");
            host.AddServiceEndpoint(typeof(IQueryFunctions), new BasicHttpBinding(), "QueryFunctions");
            host.Open();
            return host;
        }

        private void Load(string seedFile)
        {
            foreach (string raw in File.ReadAllLines(seedFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "classifier":
                        classifiers.Add(f.Skip(1).ToList());
                        break;
                    case "domain":
                        domains.Add(f[1]);
                        break;
                    case "trait":
                        traits.Add(new TraitDef { Identifier = f[1], DataType = f[2], EntityTypes = f.Skip(3).ToList() });
                        break;
                    case "function":
                        implemented.Add(f[1]);
                        if (f.Length > 2 && f[2] == "registered")
                            registered.Add(f[1]);
                        break;
                    case "linktrait":
                        linkTraits.Add(new LinkTrait
                        {
                            LinkTraitIdentifier = int.Parse(f[1]), EntityTypeIdentifier = f[2], LinkType = f[3],
                            TraitIdentifier = f[4], Match = f[5], ConditionOperator = f[6], Detail = f.Length > 7 ? f[7] : null
                        });
                        break;
                    case "entity":
                        string[] e = line.Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
                        entities.Add(new Entity
                        {
                            EntityTypeIdentifier = e[1], DomainIdentifier = e[2], Identifier = e[3],
                            Traits = e.Length < 5 ? new List<EntityTrait>() : e[4].Split('|').Select(t => t.Split(new[] { '=' }, 2))
                                .Select(p => new EntityTrait { TraitIdentifier = p[0].Trim(), Value = p[1].Trim() }).ToList()
                        });
                        break;
                    case "conflict":
                        conflicts.Add(new[] { f[2] + "/" + f[3], f[4] + "/" + f[5] }
                            .Select(k => entities.First(x => Key(x) == f[1] + "/" + k)).ToArray());
                        break;
                    default:
                        throw new InvalidDataException("Unknown seed record: " + line);
                }
            }
        }

        private static string Key(Entity e)
        {
            return e == null ? null : e.EntityTypeIdentifier + "/" + e.DomainIdentifier + "/" + e.Identifier;
        }

        /// <summary>A fault whose detail holds the text in its one member (Message, message or Possible_cause), reason the same</summary>
        private static FaultException<T> Fault<T>(string text) where T : new()
        {
            T detail = new T();
            typeof(T).GetProperties()[0].SetValue(detail, text);
            return new FaultException<T>(detail, new FaultReason(text));
        }

        /// <summary>Runs an operation body: faults pass through, any other exception becomes UnexpectedError</summary>
        private static T Run<T>(Func<T> body)
        {
            try
            {
                return body();
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Fault<UnexpectedError>(e.Message);
            }
        }

        private static void Run(Action body)
        {
            Run<object>(() => { body(); return null; });
        }

        private static LinkTrait Copy(LinkTrait t)
        {
            return new LinkTrait
            {
                LinkTraitIdentifier = t.LinkTraitIdentifier, TraitIdentifier = t.TraitIdentifier, Detail = t.Detail, Match = t.Match,
                EntityTypeIdentifier = t.EntityTypeIdentifier, LinkType = t.LinkType, ConditionOperator = t.ConditionOperator
            };
        }

        private static Entity Copy(Entity e)
        {
            return new Entity
            {
                EntityTypeIdentifier = e.EntityTypeIdentifier, DomainIdentifier = e.DomainIdentifier, Identifier = e.Identifier,
                Traits = e.Traits.Select(t => new EntityTrait { TraitIdentifier = t.TraitIdentifier, Value = t.Value }).ToList()
            };
        }

        private static string Describe(LinkTrait t)
        {
            return string.Join(" ", t.LinkTraitIdentifier, t.EntityTypeIdentifier, t.LinkType, t.TraitIdentifier, t.Match, t.ConditionOperator, t.Detail).TrimEnd();
        }

        // ILinkAlgorithmManagement

        public List<string> GetAllFunctions()
        {
            return Run(() => new List<string>(registered));
        }

        public void InsertFunction(string functionName)
        {
            Run(() =>
            {
                if (string.IsNullOrEmpty(functionName))
                    throw Fault<NullMethodeParameterOrNoValueStored>("The function name is empty");
                if (!implemented.Contains(functionName))
                    throw Fault<FunctionForMatchDoesNotExists>("Match function '" + functionName + "' does not exist on the server");
                if (registered.Contains(functionName))
                    throw Fault<FunctionForMatchAlreadyExists>("Match function '" + functionName + "' is already registered");
                registered.Add(functionName);
                Console.WriteLine("Function added: " + functionName);
            });
        }

        public void DeleteFunction(string functionName)
        {
            Run(() =>
            {
                if (string.IsNullOrEmpty(functionName))
                    throw Fault<NullMethodeParameterOrNoValueStored>("The function name is empty");
                if (!registered.Contains(functionName))
                    throw Fault<FunctionForMatchDoesNotExists>("Match function '" + functionName + "' is not registered");
                LinkTrait user = linkTraits.FirstOrDefault(t => t.Match == functionName);
                if (user != null)
                    throw Fault<FunctionForMatchIsInUseByLinkAlgorithm>("Match function '" + functionName + "' is used by link trait "
                        + user.LinkTraitIdentifier);
                registered.Remove(functionName);
                Console.WriteLine("Function deleted: " + functionName);
            });
        }

        public List<LinkTrait> GetAllLinkTraits()
        {
            return Run(() => linkTraits.Select(Copy).ToList());
        }

        public LinkTrait GetLinkTrait(int linkTraitIdentifier)
        {
            return Run(() => Copy(FindLinkTrait(linkTraitIdentifier)));
        }

        public int AddTraitToLinkAlgorithm(LinkTrait linkTrait)
        {
            return Run(() =>
            {
                Validate(linkTrait, false);
                LinkTrait stored = Copy(linkTrait);
                stored.LinkTraitIdentifier = linkTraits.Count == 0 ? 1 : linkTraits.Max(t => t.LinkTraitIdentifier) + 1;
                linkTraits.Add(stored);
                Console.WriteLine("Link trait added: " + Describe(stored));
                return stored.LinkTraitIdentifier;
            });
        }

        public void ModifyTraitFromLinkAlgorithm(LinkTrait linkTrait)
        {
            Run(() =>
            {
                Validate(linkTrait, true);
                linkTraits[linkTraits.IndexOf(FindLinkTrait(linkTrait.LinkTraitIdentifier))] = Copy(linkTrait);
                Console.WriteLine("Link trait modified: " + Describe(linkTrait));
            });
        }

        public void DeleteTraitFromLinkAlgorithm(int linkTraitIdentifier)
        {
            Run(() =>
            {
                linkTraits.Remove(FindLinkTrait(linkTraitIdentifier));
                Console.WriteLine("Link trait deleted: " + linkTraitIdentifier);
            });
        }

        public Dictionary<Entity, Entity> GetConflicts()
        {
            return Run(() => conflicts.ToDictionary(c => Copy(c[0]), c => Copy(c[1])));
        }

        public void ResolveConflict(Entity existingEntity, Entity conflictingEntity, bool link)
        {
            Run(() =>
            {
                Entity[] conflict = conflicts.FirstOrDefault(c => Key(c[0]) == Key(existingEntity) && Key(c[1]) == Key(conflictingEntity));
                if (conflict == null)
                    throw Fault<NullMethodeParameterOrNoValueStored>("The conflict is not stored");
                conflicts.Remove(conflict);
                Console.WriteLine("Conflict resolved: " + Key(conflict[0]) + " and " + Key(conflict[1]) + (link ? " linked as one" : " kept apart"));
            });
        }

        private LinkTrait FindLinkTrait(int id)
        {
            LinkTrait linkTrait = linkTraits.FirstOrDefault(t => t.LinkTraitIdentifier == id);
            if (linkTrait == null)
                throw Fault<LinkTraitDoesNotExists>("The link trait " + id + " does not exist");
            return linkTrait;
        }

        /// <summary>Checks a link trait to add or modify; for a modify its id must exist</summary>
        private void Validate(LinkTrait t, bool modify)
        {
            if (t == null || string.IsNullOrEmpty(t.TraitIdentifier) || string.IsNullOrEmpty(t.EntityTypeIdentifier)
                || string.IsNullOrEmpty(t.Match) || string.IsNullOrEmpty(t.LinkType) || string.IsNullOrEmpty(t.ConditionOperator))
                throw Fault<NullMethodeParameterOrNoValueStored>("The link trait is missing or has an empty field");
            if (modify)
                FindLinkTrait(t.LinkTraitIdentifier);
            if (!classifiers.Any(c => c.Contains(t.EntityTypeIdentifier)))
                throw Fault<EntityTypeIdentifierDoesNotExist>("The entity type '" + t.EntityTypeIdentifier + "' does not exist");
            TraitDef trait = traits.FirstOrDefault(d => d.Identifier == t.TraitIdentifier);
            if (trait == null)
                throw Fault<TraitIdentifierDoesNotExist>("The trait '" + t.TraitIdentifier + "' does not exist");
            if (!trait.EntityTypes.Contains(t.EntityTypeIdentifier))
                throw Fault<TraitNotAssignedToEntityType>("The trait '" + t.TraitIdentifier + "' is not assigned to the entity type '"
                    + t.EntityTypeIdentifier + "'");
            if (!registered.Contains(t.Match))
                throw Fault<FunctionForMatchUnknown>("Match function '" + t.Match + "' is not registered");
            if (linkTraits.Any(o => o.EntityTypeIdentifier == t.EntityTypeIdentifier && o.LinkType == t.LinkType
                && o.TraitIdentifier == t.TraitIdentifier && !(modify && o.LinkTraitIdentifier == t.LinkTraitIdentifier)))
                throw Fault<LinkTraitAlreadyAssignedToEntityType>("The trait '" + t.TraitIdentifier + "' is already in the "
                    + t.LinkType + " algorithm of the entity type '" + t.EntityTypeIdentifier + "'");
        }

        // IQueryFunctions

        public List<SupportDomain> ListSupportedDomains()
        {
            return Run(() => domains.Select(d => new SupportDomain { Identifier = d }).ToList());
        }

        public List<SupportedEntityClassifier> ListSupportedEntityTypesClassifiers(string entityTypeIdentifier)
        {
            return Run(() => classifiers.Where(c => entityTypeIdentifier == null || c.Contains(entityTypeIdentifier))
                .Select(c => new SupportedEntityClassifier { SupportedEntityTypes = c.Select(id => new SupportedEntityType { Identifier = id }).ToList() })
                .ToList());
        }

        public List<SupportedTrait> ListTraitDefinitions(string traitIdentifier)
        {
            return Run(() => traits.Where(d => traitIdentifier == null || d.Identifier == traitIdentifier)
                .Select(d => new SupportedTrait
                {
                    trait = new TraitDefinition { Identifier = d.Identifier, DataType = new CS { code = d.DataType } },
                    AssignedEntityTypes = d.EntityTypes.Select(et => new AssignedEntityTypeAndDomain { EntityTypeIdentifier = et }).ToList()
                })
                .ToList());
        }
    }
}
