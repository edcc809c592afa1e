/*
 * Small helpers over the model: sanitising names, filtering nodes and broken edges by qualified
 * type, building collaborative type strings, finding a local IPv4 address and making identifiers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using fr_ixvitor_evremex_model;

namespace evremex_csharp_utils
{
    public class RegExpHelper
    {
        /// <summary>
        /// Every character that is not a letter or a digit becomes '_'.
        /// </summary>
        public static string toRegexFriendlyName(string name)
        {
            // For example, "a-b c" becomes "a_b_c".
            return string.Concat(name.Select(c => char.IsLetterOrDigit(c) ? c : '_'));
        }
    }

    public class GenericModelUtil
    {
        public static node[] getNodesByType(XmlQualifiedName type, genericModel model)
        {
            // A null node array counts as empty, and nodes with a null type never match.
            return (model.node ?? new node[0]).Where(n => type.Equals(n.type)).ToArray();
        }

        public static nodeBrokenEdge[] getBrokenEdgesByType(XmlQualifiedName type, node node)
        {
            // Broken edges without an edge are skipped.
            return (node.brokenEdge ?? new nodeBrokenEdge[0]).Where(b => b.edge != null && type.Equals(b.edge.type)).ToArray();
        }
    }

    public class QNameUtil
    {
        public const string COLLABORATIVE_NAMESPACE = "http://fr.ixvitor.evremex/collaborative-model";

        /// <summary>
        /// The "{namespace}local" form of a collaborative model type.
        /// </summary>
        public static string collab(string local)
        {
            // collab("Task") gives the same "{namespace}local" text that QNameConverter reads back
            // into a qualified name.
            return "{" + COLLABORATIVE_NAMESPACE + "}" + local;
        }
    }

    public class IPUtil
    {
        public static string GetLocalIPAddress()
        {
            // Takes the host's first IPv4 address; if there is none, First throws
            // InvalidOperationException.
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }

    public class Util
    {
        public static string generateUUID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
