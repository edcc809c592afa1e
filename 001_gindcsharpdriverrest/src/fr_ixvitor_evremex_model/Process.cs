/*
 * Data classes for detection, deduction, process deployment, execution and monitoring messages,
 * made only of public get/set properties with no behaviour. The request types detect and deduce
 * carry collaboration and knowledge-space names plus property arrays. The response types wrap
 * their results in nested holders: detectionReport.Item gives the divergence value and
 * deductionResult gives a genericModel. A progression event nests the step counts, a
 * ProcessStatusType and the last exchange, whose in and Item strings hold message text. Notify is
 * laid out for XmlSerializer, with a notification array and an XML message.
 */
using System.Xml;
using System.Xml.Serialization;

namespace fr_ixvitor_evremex_model
{
    public class detectionGeneratorInstance
    {
        public string clazz { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string inputNgClickFunction { get; set; }
        public string outputNgClickFunction { get; set; }
    }

    public class detect
    {
        public string currentCollaborationName { get; set; }
        public string currentKnowledgeSpaceName { get; set; }
        public detectionGeneratorInstance detectionGeneratorInstance { get; set; }
        public property[] inputData { get; set; }
        public genericModel[] modelsComparison { get; set; }
        public string processInstanceId { get; set; }
    }

    public class detectResponse
    {
        public detectionReport[] detectionReports { get; set; }
    }

    public class detectionReport
    {
        public AnalyticDetectionReportType Item { get; set; }
    }

    public class AnalyticDetectionReportType
    {
        public float divergenceIndice { get; set; }
    }

    public class processGeneratorInstance
    {
        public string name { get; set; }
        /// <summary>
        /// The @ lets the keyword class be a property name, and the @ is not part of the name, so
        /// the member reads and serializes as class.
        /// </summary>
        public string @class { get; set; }
        public string favorite_domains { get; set; }
    }

    public class deduce
    {
        public string collaborationName { get; set; }
        public string knowledgeSpaceName { get; set; }
        public processGeneratorInstance processGeneratorInstance { get; set; }
        public property[] specificInputs { get; set; }
    }

    public class deductionReport
    {
        public deductionResult Item { get; set; }
    }

    public class deductionResult
    {
        public genericModel genericModel { get; set; }
    }

    public class DeployResult
    {
        public string endpointAddress { get; set; }
    }

    public class sampledProcess
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// IN_OUT is the only value, so it is also the default of an unset pattern.
    /// </summary>
    public enum PatternType { IN_OUT }

    public class exchange
    {
        public PatternType pattern { get; set; }
        public string @in { get; set; }
        /// <summary>
        /// The out message.
        /// </summary>
        public string Item { get; set; }
    }

    /// <summary>
    /// PENDING is 0, so a progression whose status is never set reads as PENDING.
    /// </summary>
    public enum ProcessStatusType { PENDING, INSTANCEEXECUTING, INSTANCEPAUSED, INSTANCETERMINATED }

    public class monitoringProcessInstanceProgressionEvent
    {
        public monitoringInstanceProgression monitoringInstanceProgression { get; set; }
    }

    public class monitoringInstanceProgression
    {
        public int currentStep { get; set; }
        public int totalSteps { get; set; }
        public ProcessStatusType processStatus { get; set; }
        public monitoringInstanceProgressionLastExchange lastExchange { get; set; }
    }

    public class monitoringInstanceProgressionLastExchange
    {
        public exchange exchange { get; set; }
    }

    public class sendASyncResponse { }

    public class cancel { }

    /// <summary>
    /// SOAP notification: Notify/NotificationMessage/Message holds the notified event.
    /// </summary>
    public class Notify
    {
        /// <summary>
        /// With no wrapper element, each NotificationMessage child of Notify becomes one item of
        /// the array.
        /// </summary>
        [XmlElement]
        public NotificationMessageHolderType[] NotificationMessage { get; set; }
    }

    public class NotificationMessageHolderType
    {
        /// <summary>
        /// As an XmlElement, the event is kept as raw XML, so any event element fits here without a
        /// class of its own.
        /// </summary>
        public XmlElement Message { get; set; }
    }
}
