/*
 * Plain data classes for the model's nodes, edges, properties, synchronisation requests and use
 * case definitions, shaped for both JSON through JSONMarshaller and XML through XmlSerializer.
 * Property names are written as declared, so the lowercase names are the wire names. Qualified
 * types travel as "{namespace}local" text, and enums travel by member name.
 */
using System.Xml;

namespace fr_ixvitor_evremex_model
{
    /// <summary>
    /// Written as "all", "confirmed" or "DRAFT", with the case as declared.
    /// </summary>
    public enum statusType { all, confirmed, DRAFT }

    public class node
    {
        public string id { get; set; }
        /// <summary>
        /// GenericModelUtil and HumanTaskUtil compare this with XmlQualifiedName equality, so both
        /// the namespace and the local name must match.
        /// </summary>
        public XmlQualifiedName type { get; set; }
        public statusType[] status { get; set; }
        public property[] property { get; set; }
        public string geolocation { get; set; }
        public nodeBrokenEdge[] brokenEdge { get; set; }
    }

    public class property
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class edge
    {
        public string id { get; set; }
        public XmlQualifiedName type { get; set; }
        public property[] property { get; set; }
    }

    /// <summary>
    /// Wraps the edge itself, which may be null; getBrokenEdgesByType skips those entries.
    /// </summary>
    public class nodeBrokenEdge
    {
        public edge edge { get; set; }
    }

    public class genericModel
    {
        public node[] node { get; set; }
        public edge[] edge { get; set; }
    }

    public class getNode
    {
        public string id { get; set; }
    }

    public class getEdge
    {
        public string id { get; set; }
    }

    public enum ConnexionModeType { CLIENT_POLLING }

    public class synchronizeRequest
    {
        /// <summary>
        /// Enums and booleans are never null, so they are always written even though nulls are
        /// ignored; an unset extractionStatus is written as "all", its first member.
        /// </summary>
        public statusType extractionStatus { get; set; }
        public bool publish { get; set; }
        public bool extract { get; set; }
        public string domain { get; set; }
        public XmlQualifiedName effectivePackage { get; set; }
        public optionalParameters optionalParameters { get; set; }
        public string[] label { get; set; }
        /// <summary>
        /// A model carried as JSON text inside the request rather than as nested objects.
        /// </summary>
        public string jsonModel { get; set; }
    }

    public class optionalParameters
    {
        public optionalParametersPublication publication { get; set; }
    }

    public class optionalParametersPublication
    {
        public ConnexionModeType mode { get; set; }
        public publishOptions publishOptions { get; set; }
    }

    public class publishOptions
    {
        public bool desactivateNotification { get; set; }
        public bool desactivatePreAndPostTreament { get; set; }
    }

    public class effectiveDomain
    {
        public string name { get; set; }
    }

    public class completeUsecaseDefinition
    {
        public string name { get; set; }
        public completeUsecaseDefinitionResourcesByType[] resourcesByType { get; set; }
    }

    public class completeUsecaseDefinitionResourcesByType
    {
        public ResourceURLType[] resources { get; set; }
    }

    public class ResourceURLType
    {
        public string url { get; set; }
        public bool selected { get; set; }
    }
}
