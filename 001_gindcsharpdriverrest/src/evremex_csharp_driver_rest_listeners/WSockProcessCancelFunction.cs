/*
 * Decodes a websocket message that carries a task cancellation into a cancel object and passes it
 * to the subclass through onCancel.
 */
using evremex_csharp_driver_rest_app;
using evremex_csharp_model;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest_listeners
{
    public abstract class WSockProcessCancelFunction : AppWSockUserFunction
    {

        /// <summary>
        /// Run calls this once per message, and only after decoding succeeds; a malformed message
        /// makes Run throw before this is reached.
        /// </summary>
        public abstract void onCancel(fr_ixvitor_evremex_model.cancel cancel);

        public WSockProcessCancelFunction() : base("cancelTask") { }

        public override void Run(fr_ixvitor_evremex_websocket.message message)
        {
            // Same double-encoded getResult layout; the cancel object sits at event.cancel.
            fr_ixvitor_evremex_model.cancel cancel = JSONMarshaller.unmarshall<fr_ixvitor_evremex_model.cancel>(JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"]["cancel"].ToString());
            onCancel(cancel);
        }
    }
}
