/*
 * Holds one loaded use case and the websocket functions for its channel. Functions must be added
 * before startWSockUsecaseChannel, since the channel copies the list when it opens; later
 * additions are not called by that channel. SystemUser keeps these contexts in order, and
 * ProcessDriverClient.deduce reads the collaboration and knowledge space names from the one added
 * last.
 */
using System;
using System.Collections.Generic;
using fr_ixvitor_evremex_model;
using evremex_csharp_utils_websocket;

namespace evremex_csharp_utils
{
    /// <summary>
    /// A loaded use case: its knowledge space, collaboration, project and domain, and the
    /// functions that its websocket channel calls.
    /// </summary>
    public class UsecaseContext
    {
        private string knowledgeSpaceName;
        private string collaborationName;
        private string rioxo_address;
        private node project;
        private effectiveDomain effectiveDomain;
        /// <summary>
        /// Starts empty, so starting the channel with nothing added gives a channel that calls no
        /// function.
        /// </summary>
        private List<WSockFunction> wSockFunctions = new List<WSockFunction>();
        private WSockChannel usecaseChannel;

        public UsecaseContext(string knowledgeSpaceName, string collaborationName, string rioxo_address, node project, effectiveDomain effectiveDomain)
        {
            this.knowledgeSpaceName = knowledgeSpaceName;
            this.collaborationName = collaborationName;
            this.rioxo_address = rioxo_address;
            this.project = project;
            this.effectiveDomain = effectiveDomain;
        }

        public string getKnowledgeSpaceName()
        {
            return knowledgeSpaceName;
        }

        public string getCollaborationName()
        {
            return collaborationName;
        }

        public node getProject()
        {
            return project;
        }

        public effectiveDomain getEffectiveDomain()
        {
            return effectiveDomain;
        }

        public void addWSockFunction(WSockFunction function)
        {
            wSockFunctions.Add(function);
        }

        /// <summary>
        /// Opens the use case channel; the functions added so far receive its messages.
        /// </summary>
        public void startWSockUsecaseChannel()
        {
            // Both names are percent-escaped, so a collaboration named "My Collab" is sent as
            // "My%20Collab"; the WSockChannel constructor blocks until the connection is made.
            usecaseChannel = new WSockChannel(rioxo_address + "/websocket/usecase?collaborationName=" + Uri.EscapeDataString(collaborationName) + "&knowledgeSpaceName=" + Uri.EscapeDataString(knowledgeSpaceName), wSockFunctions);
        }
    }
}
