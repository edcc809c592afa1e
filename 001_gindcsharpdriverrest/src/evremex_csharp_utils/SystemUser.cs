using System;
using System.Collections.Generic;
using System.Text;

namespace evremex_csharp_utils
{
    /// <summary>
    /// The platform account the driver signs in with, and the use case contexts it has opened.
    /// </summary>
    public class SystemUser
    {
        public static SystemUser DEFAULT_ADMIN = new SystemUser("admin", "admin", "admin");

        private string login;
        private string password;
        private string nodeId;
        private List<UsecaseContext> usecaseContexts = new List<UsecaseContext>();

        public SystemUser(string login, string password, string nodeId)
        {
            this.login = login;
            this.password = password;
            this.nodeId = nodeId;
        }

        /// <summary>
        /// Basic authentication token: Base64 of "login:password".
        /// </summary>
        public string getToken()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        public string getNodeId()
        {
            return nodeId;
        }

        public void addUsecaseContext(UsecaseContext context)
        {
            usecaseContexts.Add(context);
        }

        /// <summary>
        /// The context added last, or null before any.
        /// </summary>
        public UsecaseContext getUsecaseContext()
        {
            return usecaseContexts.Count > 0 ? usecaseContexts[usecaseContexts.Count - 1] : null;
        }
    }
}
