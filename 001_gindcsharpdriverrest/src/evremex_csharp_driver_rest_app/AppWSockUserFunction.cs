using fr_ixvitor_evremex_model;
using fr_ixvitor_evremex_websocket;
using evremex_csharp_model;
using evremex_csharp_utils_websocket;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest_app
{
    /// <summary>
    /// A function of a user channel, acting for the user it is affected to.
    /// </summary>
    public abstract class AppWSockUserFunction : WSockFunction
    {
        protected internal AppUser user;

        public AppWSockUserFunction(string methodNamePath) : base(methodNamePath) { }
    }

    public abstract class AppWSockTODOFunction : AppWSockUserFunction
    {
        public AppWSockTODOFunction() : base("newTask") { }

        public override void Run(message message)
        {
            // The task sits at event.newTask in the double-encoded getResult.
            onReceiveTask(new AppTask(JSONMarshaller.unmarshall<getTasksResponseTaskWithStatus>(JObject.Parse(JSONMarshaller.unmarshall<getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"][this.MethodNamePath].ToString())));
        }

        public abstract void onReceiveTask(AppTask newTask);
    }
}
