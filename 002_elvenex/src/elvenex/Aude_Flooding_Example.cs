/*
 * Runs the "Aude Flooding" use case end to end against an evremex server: it loads the use case,
 * deduces a process from the draft Objective nodes, deploys and runs it, and then drives it until
 * it ends or is cancelled. Listener objects created in run are handed to the admin user, the use
 * case channel and the process driver; their callbacks set state that run later reads. The add and
 * remove node listeners get the process instance id only after the process starts, and they
 * forward node events to the base class's divergence detection. That detection may cancel the
 * process. The wait loop near the end stops once the response listener or the cancel listener
 * raises its flag.
 */
using fr_ixvitor_evremex_model;
using vellafen;
using evremex_csharp_driver_rest;
using evremex_csharp_driver_rest_listeners;
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_driver_rest_app;
using evremex_csharp_utils;
using evremex_csharp_utils_websocket;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace elvenex
{
    public class Aude_Flooding_Example : IUCExample
    {
        public Aude_Flooding_Example(string dns_address) : base(dns_address) { }
        public Aude_Flooding_Example(Program.IOptions options) : base(options) { }
        public Aude_Flooding_Example(string configFile, int ignore) : base(configFile, ignore) { }
        public Aude_Flooding_Example(string host, int rioda_port, int riose_port, int rioxo_port, int riota_port)
            : base(host, rioda_port, riose_port, rioxo_port, riota_port) { }

        /// <summary>
        /// Used as the collaboration when loading the use case and as a suffix when building
        /// objective ids in run.
        /// </summary>
        public override string getCollaborationName()
        {
            return "R-IO Suite WorkSpace";
        }

        /// <summary>
        /// Picks the predefined use case definition by name in run and becomes the second suffix of
        /// objective ids.
        /// </summary>
        public override string getKnowledgeSpaceName()
        {
            return "Aude Flooding";
        }

        /// <summary>
        /// Either returns true after the process instance ends or is cancelled and has been
        /// deleted, or throws; when no draft objectives exist it throws instead of returning false.
        /// </summary>
        public override async Task<bool> run()
        {
            RestDriver driver = this.createRestDriver(SystemUser.DEFAULT_ADMIN);
            Console.WriteLine("Rest driver version: " + driver.getVersion());
            Console.WriteLine("Rest driver creation date: " + driver.getCreationDate());
            Console.WriteLine("Rest driver unity compatiblity version: " + driver.getUnityVersion());
            System.Threading.Thread.Sleep(2000);

            Console.WriteLine("\n\nLoad usecase:");
            // The definition is looked up by the knowledge space name and then loaded into the
            // collaboration returned by getCollaborationName.
            completeUsecaseDefinition ud = await driver.metaModelDriver.findPredefinedUsecaseDefinitionByName(this.getKnowledgeSpaceName());
            UsecaseContext uc = await driver.metaModelDriver.loadUsecase(ud, this.getCollaborationName(), false);
            Console.WriteLine("\tusecase loaded");

         
            // Api model
            Console.WriteLine("\tquery");
            genericModel res = await driver.modelDriver.query(@"match (n:instance) where n.geolocation contains 'itemView' return n");
            // Null node or edge arrays in the query result are printed as 0 rather than
            // dereferenced.
            Console.WriteLine("\t=> nodes: " + (res.node != null ? res.node.Length : 0) + " -  edges: " + (res.edge != null ? res.edge.Length : 0));
            Console.WriteLine("\t=> query realized");

            //all inits and charge to finish before use api users, process, ...
            System.Console.WriteLine("\tmodel api done");
            // Users are refreshed first so findUserById can resolve the default admin's node id to
            // an AppUser.
            await driver.appUserTaskDriver.refreshUsers();
            AppUser adminUser = driver.appUserTaskDriver.findUserById(SystemUser.DEFAULT_ADMIN.getNodeId());
            MyProcessResponseWSockFunction myProcessResponseWSockFunction = new MyProcessResponseWSockFunction();
            MyProcessCancelWSockFunction myProcessCancelWSockFunction = new MyProcessCancelWSockFunction();
            // The response and cancel listeners are also kept in locals because their flags end
            // the wait loop further down.
            adminUser.affectTaskBehaviours(new List<AppWSockUserFunction> { new MyUserTodoListener(), myProcessResponseWSockFunction, myProcessCancelWSockFunction });
            await adminUser.login();

            List<AppTask> tasks = await adminUser.refreshTodoList();
            Console.WriteLine("\tnumber of tasks: " + tasks.Count);

            // Both node listeners hold the driver and this instance so their callbacks can call
            // detectCriticalDivergenceOnNodeAsync; they are registered before the channel is
            // started.
            MyWSockAddNodeEventFunction addNodeEventFunction = new MyWSockAddNodeEventFunction(driver, this);
            uc.addWSockFunction(addNodeEventFunction);
            MyWSockRemoveNodeEventFunction removeNodeEventFunction = new MyWSockRemoveNodeEventFunction(driver, this);
            uc.addWSockFunction(removeNodeEventFunction);                
            uc.startWSockUsecaseChannel();

            System.Console.WriteLine("\n\nProcess API:");
            // Only Objective nodes in DRAFT status are fetched; together they form the goal set of
            // the SatisfactionStrategy used for deduction.
            node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.evremex/collaborative-model") }, null, statusType.DRAFT);
            Console.WriteLine("\tobjectives: " + (objectives != null ? objectives.Length : 0));
            if (objectives != null && objectives.Length > 0)
            {
                Console.WriteLine("\tStart process deduction... ");
                deductionReport[] deductionReports = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
                Console.WriteLine("\tprocess deduction achieved");
                // Only the first deduction report is used, so an empty report array throws here.
                deductionResult deductionResult = deductionReports[0].Item;
                Console.WriteLine("\tDeploy process... ");
                genericModel processModel = deductionResult.genericModel;
                // Only the first Process node of the deduced model is deployed and run; an empty
                // result throws at the indexing below.
                node[] processes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.evremex/collaborative-model"), processModel);
                node processNode = processes[0];
                node[] taskNodes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Task", "http://fr.ixvitor.evremex/collaborative-model"), processModel);
                // For each task whose first Created_By broken edge has a "satisfies" property, the
                // task's geolocation is copied from the Actuality or Potentiality that the
                // satisfied objective Concerns. Tasks without such an edge or property keep their
                // own geolocation.
                foreach (node task in taskNodes)
                {
                    nodeBrokenEdge[] bEdges = GenericModelUtil.getBrokenEdgesByType(new XmlQualifiedName("Created_By", "http://fr.ixvitor.evremex/collaborative-model"), task);
                    if (bEdges.Length > 0)
                    {
                        nodeBrokenEdge bEdge = bEdges[0];
                        property pSatisfies = PropertyUtil.findPropertyByName("satisfies", bEdge.edge.property, false);
                        if (pSatisfies != null)
                        {
                            // The property value is a JSON array turned into rows of properties;
                            // only the "id" of the first row is used.
                            List<List<property>> properties = PropertyUtil.convertJSONArrayToTable(JArray.Parse(pSatisfies.value));
                            string id_objective = PropertyUtil.findPropertyByName("id", properties[0].ToArray(), false).value;
                            // The raw id is qualified as "<id>_c__<collaboration>_k__<knowledge
                            // space>", with both names passed through toRegexFriendlyName, so it
                            // matches the modelNodeId stored for that objective in this
                            // collaboration.
                            id_objective = id_objective + "_c__" + RegExpHelper.toRegexFriendlyName(this.getCollaborationName()) + "_k__" + RegExpHelper.toRegexFriendlyName(this.getKnowledgeSpaceName());
                            // Only the first matching node is used, and an empty result throws
                            // here.
                            node node = (await driver.modelDriver.query("match (o:`" + QNameUtil.collab("Objective") + "` { modelNodeId: \"" + id_objective + "\"} )-[c:`" + QNameUtil.collab("Concerns") + "`]->(ap) where ap:`" + QNameUtil.collab("Actuality") + "` or ap:`" + QNameUtil.collab("Potentiality") + "` return ap")).node[0];
                            task.geolocation = node.geolocation;
                        }
                    }
                }
                DeployResult deployResult = await driver.processDriver.deploy(processNode);
                // The request names the process by its node id and its "name" property and targets
                // the endpoint address returned by deploy.
                RunProcessRequest runReq = new RunProcessRequest() { sampledProcess = new sampledProcess() { id = processNode.id, name = PropertyUtil.findPropertyByName("name", processNode.property, false).value }, endpointAddress = deployResult.endpointAddress, requestHeaderContext = new RequestHeaderContext() };
                System.Console.WriteLine("\tprocess surpervised");
                string processInstanceId = await driver.processDriver.runASync(runReq);
                // Until these setters run, the listeners pass a null instance id, and
                // detectCriticalDivergenceOnNodeAsync then skips detection.
                addNodeEventFunction.setProcessInstanceId(processInstanceId);
                removeNodeEventFunction.setProcessInstanceId(processInstanceId);
                System.Console.WriteLine("\tprocess started");
                await driver.processDriver.supervise(processInstanceId);

                MyMonitoringExchangeWSockFunction myMonitoringWSockFunction = new MyMonitoringExchangeWSockFunction();
                // From here on, each progression event replaces the stored progression that
                // processIsRunning reads.
                await driver.processDriver.subscribeExchangesByInstance(processInstanceId, myMonitoringWSockFunction);
                Console.WriteLine("\tsubscription achieved");

                exchange[] exchanges = await driver.processDriver.exchangesByInstance(processInstanceId);
                Console.WriteLine("\texisting exchanges: " + exchanges.Length);

                tasks = await adminUser.refreshTodoList();
                System.Console.WriteLine("\tnumber of tasks: " + tasks.Count);
                // Prints true if no progression event has arrived yet.
                System.Console.WriteLine("\tprocessIsRunning: " + this.processIsRunning(myMonitoringWSockFunction));
                // At most three successful task updates are made; a failed update is only logged,
                // is not counted, and the loop goes on to the next task.
                int maxTask = 3;
                int taskN = 0;
                foreach (AppTask task in tasks)
                {
                    if (task.status != StatusType1.COMPLETED)
                    {
                        try
                        {
                            await adminUser.updateTask(task, StatusType1.COMPLETED);
                            System.Console.WriteLine("update task: " + task.getTask().name);
                            // Printed before the increment, so the first completed task shows "0
                            // >= 3".
                            System.Console.WriteLine(taskN + " >=  " + maxTask);
                            taskN = taskN + 1;
                            if (taskN >= maxTask)
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Warning!!!: " + e.Message);
                        }

                    }
                }
                System.Console.WriteLine("\tpush model");
                // Pushes one DRAFT Actuality node named "Actuality_1" with a fresh UUID id. The
                // add-node listener then sees an Actuality node and starts divergence detection
                // for the running instance.
                await driver.modelDriver.push(new genericModel { node = new node[] { new node { id = "node-" + Util.generateUUID(), status = new statusType[] { statusType.DRAFT }, type = new XmlQualifiedName("Actuality", "http://fr.ixvitor.evremex/collaborative-model"), property = new property[] { new property { name = "name", value = "Actuality_1" } } } } });
                // This pause gives the add-node event that the push raised time to reach its
                // listener before the wait loop starts polling.
                System.Threading.Thread.Sleep(1000);

                // No timeout: the loop blocks this thread and polls every 500 ms until a process
                // response or a cancel event flips one of the two flags.
                while (!myProcessResponseWSockFunction.ProcessEnded && !myProcessCancelWSockFunction.ProcessCancel)
                {
                    System.Console.WriteLine("Wait detection achieved !!!");
                    System.Threading.Thread.Sleep(500);
                }

                System.Console.WriteLine("\tprocess ended or cancelled");

                // The process instance is deleted only after it has ended or been cancelled.
                await driver.processDriver.delete(processInstanceId);
            }
            else
            {
                throw new Exception("No objectives found !!!");
            }
            System.Console.WriteLine("Usecase successfull !!!");
            return true;
        }

        /// <summary>
        /// Reports true while no progression has been received yet, or while the status is INSTANCEEXECUTING
        /// or PENDING.
        /// </summary>
        private bool processIsRunning(MyMonitoringExchangeWSockFunction myMonitoringWSockFunction)
        {
            // A progression whose current step equals its total steps is marked INSTANCETERMINATED in place, so
            // the next check for this event also sees INSTANCETERMINATED.
            if (myMonitoringWSockFunction.getCurrentProcessProgression() != null && myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.currentStep == myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.totalSteps)
            {
                myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus = ProcessStatusType.INSTANCETERMINATED;
            }
            if (myMonitoringWSockFunction.getCurrentProcessProgression() == null || myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.INSTANCEEXECUTING
                    || myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.PENDING)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Forwards every add-node event from the use case channel to divergence detection as
        /// Action.ADD, using the instance id set after the process starts.
        /// </summary>
        public class MyWSockAddNodeEventFunction : WSockAddNodeEvent
        {
            private RestDriver driver;
            private string processInstanceId;
            private IUCExample uc;

            public MyWSockAddNodeEventFunction(RestDriver driver, IUCExample uc)
            {
                this.driver = driver;
                this.uc = uc;
            }

            /// <summary>
            /// The returned detection task is not awaited, so this callback returns before
            /// detection finishes.
            /// </summary>
            public override void onAddNodeEvent(addNodeEvent response)
            {
                Console.WriteLine("onAddNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, Action.ADD, driver, this.processInstanceId);
            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }

        /// <summary>
        /// Same as the add listener but reports Action.REMOVE for removed nodes.
        /// </summary>
        public class MyWSockRemoveNodeEventFunction : WSockRemoveNodeEvent
        {
            private RestDriver driver;
            private string processInstanceId;
            private IUCExample uc;

            public MyWSockRemoveNodeEventFunction(RestDriver driver, IUCExample uc)
            {
                this.driver = driver;
                this.uc = uc;
            }

            public override void onRemoveNodeEvent(removeNodeEvent response)
            {
                Console.WriteLine("onRemoveNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, Action.REMOVE, driver, this.processInstanceId);
            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }

        /// <summary>
        /// Keeps the latest process progression event for processIsRunning. For IN_OUT exchanges it
        /// also logs the human task name and its statuses found in the SOAP bodies.
        /// </summary>
        public class MyMonitoringExchangeWSockFunction : WSockMonitoringExchangeProgressionEvent
        {
            /// <summary>
            /// Null until the first progression event arrives, which processIsRunning treats as
            /// still running.
            /// </summary>
            private monitoringProcessInstanceProgressionEvent currentProcessProgression;

            public MyMonitoringExchangeWSockFunction()
            {
            }

            public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
            {
                Console.WriteLine("monitoring exchange received !!!");
                // Stored before the exchange is inspected, so even events without an IN_OUT
                // exchange update the progression.
                this.currentProcessProgression = mpipe;
                exchange exchange = mpipe.monitoringInstanceProgression.lastExchange.exchange;
                if (exchange != null && exchange.pattern == PatternType.IN_OUT)
                {
                    XmlElement inElts = SOAPSender.ParseSoapMsgAndGetBody(exchange.@in);
                    XmlElement outElts = SOAPSender.ParseSoapMsgAndGetBody(exchange.Item);

                    //task name
                    HumanTaskUtil.AchievedType achievedType = HumanTaskUtil.AchievedType.NOT_REALIZED;
                    HumanTaskUtil.AcceptanceType acceptanceType = HumanTaskUtil.AcceptanceType.TO_DO;
                    string task_name = null;

                    if (inElts != null && HumanTaskUtil.isHumanTask(inElts))
                    {
                        node node1 = HumanTaskUtil.getHumanTask(inElts);
                        task_name = PropertyUtil.findPropertyByName("name", node1.property, false).value;
                        achievedType = HumanTaskUtil.getAchievedStatus(node1);
                        acceptanceType = HumanTaskUtil.getAcceptanceStatus(node1);
                    }
                    // Checked after the in body, so when both bodies hold a human task the out
                    // body's values replace the in body's.
                    if (outElts != null && HumanTaskUtil.isHumanTask(outElts))
                    {
                        node node1 = HumanTaskUtil.getHumanTask(outElts);
                        task_name = PropertyUtil.findPropertyByName("name", node1.property, false).value;
                        achievedType = HumanTaskUtil.getAchievedStatus(node1);
                        acceptanceType = HumanTaskUtil.getAcceptanceStatus(node1);
                    }
                    Console.WriteLine("################### task name             = " + task_name);
                    Console.WriteLine("################### task achievedStatus   = " + achievedType.ToString());
                    Console.WriteLine("################### task acceptanceStatus = " + acceptanceType.ToString());
                }
            }

            public monitoringProcessInstanceProgressionEvent getCurrentProcessProgression()
            {
                return this.currentProcessProgression;
            }
        }

        /// <summary>
        /// Signals the end of the process: any process response sets ProcessEnded, which stops the
        /// wait loop in run.
        /// </summary>
        public class MyProcessResponseWSockFunction : WSockProcessResponseFunction
        {
            private bool processEnded;
            public MyProcessResponseWSockFunction()
            {
            }

            public bool ProcessEnded { get => processEnded; set => processEnded = value; }

            public override void onReceiveProcessResponse(sendASyncResponse response)
            {
                Console.WriteLine("process response received !!!");
                this.processEnded = true;
            }
        }

        /// <summary>
        /// Any cancel event sets ProcessCancel, which also stops the wait loop in run; a cancel
        /// issued by divergence detection can end the run this way.
        /// </summary>
        public class MyProcessCancelWSockFunction : WSockProcessCancelFunction
        {
            private bool processCancel;

            public MyProcessCancelWSockFunction()
            {
            }

            public bool ProcessCancel { get => processCancel; set => processCancel = value; }

            public override void onCancel(cancel cancel)
            {
                Console.WriteLine("process cancel received !!!");
                this.processCancel = true;
            }
        }

        /// <summary>
        /// Only logs each task pushed to the user it is attached to; it changes no state.
        /// </summary>
        public class MyUserTodoListener : AppWSockTODOFunction
        {
            public MyUserTodoListener()
            {

            }

            public override void onReceiveTask(AppTask newTask)
            {
                Console.WriteLine("receive new task: " + newTask.getId() + " for user: " + this.user.getId());
            }
        }
    }
}
