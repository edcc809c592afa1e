/*
 * Recognises and reads human task nodes carried as XML, and extracts the payload of a SOAP
 * message. SOAPSender pulls the first element out of the Body. An element can be tested with
 * isHumanTask and turned into a node by getHumanTask. getAchievedStatus and getAcceptanceStatus
 * then read that node's properties, falling back to NEUTRAL.
 */
using System.Xml;
using fr_ixvitor_evremex_model;
using evremex_csharp_model;

namespace evremex_csharp_utils
{
    /// <summary>
    /// Reads the human task node that a process exchange carries, in its XML form.
    /// </summary>
    public class HumanTaskUtil
    {
        public enum AchievedType { NEUTRAL, NOT_REALIZED }

        public enum AcceptanceType { NEUTRAL, TO_DO }

        public static bool isHumanTask(XmlElement element)
        {
            // The name test comes first, so elements other than node are never deserialised; the
            // type must match both the local name Task and the collaborative namespace.
            return element.LocalName == "node" && new XmlQualifiedName("Task", QNameUtil.COLLABORATIVE_NAMESPACE).Equals(getHumanTask(element).type);
        }

        public static node getHumanTask(XmlElement element)
        {
            return XMLMarshaller.unmarshall<node>(element.OuterXml);
        }

        public static AchievedType getAchievedStatus(node task)
        {
            property status = PropertyUtil.findPropertyByName("achievedStatus", task.property);
            // A missing property means NEUTRAL; a present value must spell an enum member exactly,
            // case included, or Enum.Parse throws ArgumentException.
            return status != null ? (AchievedType)System.Enum.Parse(typeof(AchievedType), status.value) : AchievedType.NEUTRAL;
        }

        public static AcceptanceType getAcceptanceStatus(node task)
        {
            property status = PropertyUtil.findPropertyByName("acceptanceStatus", task.property);
            return status != null ? (AcceptanceType)System.Enum.Parse(typeof(AcceptanceType), status.value) : AcceptanceType.NEUTRAL;
        }
    }

    public class SOAPSender
    {
        /// <summary>
        /// The first element inside the SOAP Body; null for a null or empty message or an empty
        /// Body.
        /// </summary>
        public static XmlElement ParseSoapMsgAndGetBody(string soap)
        {
            if (string.IsNullOrEmpty(soap))
                return null;
            XmlDocument document = new XmlDocument();
            document.LoadXml(soap);
            // Body is matched by local name, so any SOAP namespace prefix works; text and comment
            // nodes inside it are skipped.
            foreach (XmlNode child in document.DocumentElement.ChildNodes)
            {
                if (child is XmlElement && child.LocalName == "Body")
                {
                    foreach (XmlNode content in child.ChildNodes)
                    {
                        if (content is XmlElement)
                            return (XmlElement)content;
                    }
                }
            }
            return null;
        }
    }
}
