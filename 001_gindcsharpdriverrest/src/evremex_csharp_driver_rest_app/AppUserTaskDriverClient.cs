using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using evremex_csharp_driver_rest;

namespace evremex_csharp_driver_rest_app
{
    /// <summary>
    /// The platform's users, each with its to-do list and user channel.
    /// </summary>
    public class AppUserTaskDriverClient
    {
        private UsersDriverClient usersDriver;
        private TasksDriverClient tasksDriver;
        private List<AppUser> users = new List<AppUser>();

        public AppUserTaskDriverClient(UsersDriverClient usersDriver, TasksDriverClient tasksDriver)
        {
            this.usersDriver = usersDriver;
            this.tasksDriver = tasksDriver;
        }

        public async Task refreshUsers()
        {
            users = (await usersDriver.getUsers()).Select(u => new AppUser(u, tasksDriver)).ToList();
        }

        /// <summary>
        /// The user with that id, or null.
        /// </summary>
        public AppUser findUserById(string id)
        {
            return users.FirstOrDefault(u => u.getId() == id);
        }
    }
}
