using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils_websocket;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest_listeners
{
    /// <summary>
    /// Decodes a websocket message into a process progression event and passes it to the subclass
    /// callback. The base constructor receives the function name
    /// "monitoringProcessInstanceProgressionEvent".
    /// </summary>
    public abstract class WSockMonitoringExchangeProgressionEvent : WSockFunction
    {
        public WSockMonitoringExchangeProgressionEvent() : base("monitoringProcessInstanceProgressionEvent") { }
        public override void Run(fr_ixvitor_evremex_websocket.message message)
        {
            // The content is JSON whose "getResult" object carries jsonResult, itself a JSON
            // string, so it is parsed a second time. A missing key makes the indexer return null
            // and the following ToString throw.
            JObject getResultRcvd = JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult);
            monitoringProcessInstanceProgressionEvent mpipe = JSONMarshaller.unmarshall<monitoringProcessInstanceProgressionEvent>(getResultRcvd["event"].ToString());
            // The progression part is read from the "event" object under the key MethodNamePath
            // and assigned to the event explicitly before the callback runs.
            monitoringInstanceProgression mip = JSONMarshaller.unmarshall<monitoringInstanceProgression>(getResultRcvd["event"][this.MethodNamePath].ToString());
            mpipe.monitoringInstanceProgression = mip;
            this.onReceiveMonitoringProcessInstanceProgressionEvent(mpipe);
        }

        public abstract void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe);
    }
}
