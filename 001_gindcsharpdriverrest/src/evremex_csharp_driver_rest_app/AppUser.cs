/*
 * Wraps a platform user for client code: its websocket functions, its user channel, and its to-do
 * list fetched through TasksDriverClient. affectTaskBehaviours must run before login, because the
 * channel copies the function list when it opens; functions given later are called only after
 * login(true). Each task in the list becomes an AppTask holding the task and a status that
 * updateTask keeps in step locally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;
using evremex_csharp_utils_websocket;

namespace evremex_csharp_driver_rest_app
{
    public class AppUser
    {
        private user user;
        private TasksDriverClient tasksDriver;
        /// <summary>
        /// Starts empty, so login works before any functions are affected; the channel then calls
        /// nothing.
        /// </summary>
        private List<AppWSockUserFunction> functions = new List<AppWSockUserFunction>();
        private WSockChannel userChannel;

        public AppUser(user user, TasksDriverClient tasksDriver)
        {
            this.user = user;
            this.tasksDriver = tasksDriver;
        }

        public string getId()
        {
            return user.userId;
        }

        /// <summary>
        /// The functions that the user channel calls, each acting for this user.
        /// </summary>
        public void affectTaskBehaviours(List<AppWSockUserFunction> functions)
        {
            this.functions = functions;
            foreach (AppWSockUserFunction function in functions)
                function.user = this;
        }

        /// <summary>
        /// Opens the user channel; an open one is kept unless reconnect is asked.
        /// </summary>
        public Task login(bool reconnect = false)
        {
            // A closed or never-opened channel is always replaced; an open one is replaced only
            // when reconnect is true, after it is closed.
            if (userChannel != null && userChannel.isOpen())
            {
                if (!reconnect)
                    return Task.CompletedTask;
                userChannel.close();
            }
            userChannel = new WSockChannel(tasksDriver.getRioxoAddress() + "/websocket/user?userId=" + getId(), functions);
            return Task.CompletedTask;
        }

        public async Task<List<AppTask>> refreshTodoList()
        {
            getTasksResponseTaskWithStatus[] tasks = await tasksDriver.getTodoList(user);
            // A null answer gives an empty list rather than null.
            return tasks == null ? new List<AppTask>() : tasks.Select(t => new AppTask(t)).ToList();
        }

        public async Task<bool> updateTask(AppTask task, StatusType1 status)
        {
            bool updated = await tasksDriver.updateTask(task.getTask(), getId(), status);
            // The local copy takes the new status once the call returns; the server's boolean is
            // passed back unchanged.
            task.status = status;
            return updated;
        }
    }

    /// <summary>
    /// Pairs a task with its status; status is settable so the list can follow updates without
    /// fetching again.
    /// </summary>
    public class AppTask
    {
        private task task;

        public StatusType1 status { get; set; }

        public AppTask(getTasksResponseTaskWithStatus taskWithStatus)
        {
            this.task = taskWithStatus.task;
            this.status = taskWithStatus.status;
        }

        public task getTask()
        {
            return task;
        }

        public string getId()
        {
            return task.id;
        }
    }
}
