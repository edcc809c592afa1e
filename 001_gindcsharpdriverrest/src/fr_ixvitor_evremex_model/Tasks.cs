/*
 * To-do messages: getTasks asks by userId and gets back tasks paired with a StatusType1, and
 * updateTask sends a task's new status along with user, collaboration and knowledge-space names.
 */
namespace fr_ixvitor_evremex_model
{
    /// <summary>
    /// TO_DO is 0, so a status that is never set reads TO_DO.
    /// </summary>
    public enum StatusType1 { TO_DO, ONGOING, COMPLETED }

    public class user
    {
        public string userId { get; set; }
    }

    public class task
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class getTasks
    {
        public string userId { get; set; }
    }

    public class getTasksResponse
    {
        public getTasksResponseTaskWithStatus[] taskWithStatus { get; set; }
    }

    public class getTasksResponseTaskWithStatus
    {
        public task task { get; set; }
        public StatusType1 status { get; set; }
    }

    public class updateTask
    {
        public string userId { get; set; }
        public string collaborationName { get; set; }
        public string knowledgeSpaceName { get; set; }
        public task task { get; set; }
        public StatusType1 status { get; set; }
    }

    public class updateTaskResponse { }
}
