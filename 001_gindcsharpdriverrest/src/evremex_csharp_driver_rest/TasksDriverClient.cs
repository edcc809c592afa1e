/*
 * Reads and updates a user's to-do list on the server at rioxo_address. Both methods set headers
 * from the SystemUser held here, post a JSON request, and throw on any status other than 200.
 * updateTask takes its collaboration and knowledge-space names from the user's current use-case
 * context, so that context must be set before it is called.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using NLog;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace evremex_csharp_driver_rest
{
    public class TasksDriverClient : ITasks
    {
        private string rioxo_address = null;
        private SystemUser user = null;

        private readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rioxo_address">base address the server (ex: http://localhost:8380)</param>
        public TasksDriverClient(string rioxo_address, SystemUser user)
        {
            if (rioxo_address == null)
                throw new Exception("rioxo_address cannot be null !!!");

            if (user == null)
                throw new Exception("user cannot be null !!!");

            this.rioxo_address = rioxo_address;
            this.user = user;
        }

        public string getRioxoAddress()
        {
            return this.rioxo_address;
        }

        /// <summary>
        /// The task owner comes from the model user argument, which is separate from the SystemUser
        /// whose headers are sent.
        /// </summary>
        public async Task<getTasksResponseTaskWithStatus[]> getTodoList(fr_ixvitor_evremex_model.user user)
        {
            getTasks getTasks = new getTasks();

            getTasks.userId = user.userId;

            HTTPClientUtil.setHTTPHeader(client, this.user);

            StringContent queryString = new StringContent(JSONMarshaller.marshall(getTasks), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(this.rioxo_address + "/connector/todolist/getTasks", queryString);
            string responseStr = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);


            getTasksResponse getTasksResponse = JSONMarshaller.unmarshall<getTasksResponse>(responseStr);

            return getTasksResponse.taskWithStatus;
        }

        /// <summary>
        /// Sends the task with its new status under the current use case. Returns true on any 200
        /// reply. The reply is unmarshalled but not inspected, so a server-side refusal that still
        /// answers 200 is reported as success.
        /// </summary>
        public async Task<bool> updateTask(task task, string userId, StatusType1 statusTask)
        {
            updateTask updateTask = new updateTask();

            updateTask.userId = userId;
            // Both names come from whichever use-case context the SystemUser reports as current.
            updateTask.collaborationName = user.getUsecaseContext().getCollaborationName();
            updateTask.knowledgeSpaceName = user.getUsecaseContext().getKnowledgeSpaceName();
            updateTask.task = task;
            updateTask.status = statusTask;

            HTTPClientUtil.setHTTPHeader(client, this.user);

            StringContent queryString = new StringContent(JSONMarshaller.marshall(updateTask), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(this.rioxo_address + "/connector/todolist/updateTask", queryString);
            string responseStr = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);


            updateTaskResponse updateTaskResponse = JSONMarshaller.unmarshall<updateTaskResponse>(responseStr);

            return true;
        }

    }
}
