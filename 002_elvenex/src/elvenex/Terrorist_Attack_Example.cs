/*
 * Runs one crisis scenario end to end through a RestDriver. It loads a predefined usecase, starts
 * the JSON-connector sensors, sends three smoke readings and queries the model. It then logs the
 * admin user in with task listeners, deduces a process from the Objective nodes, and deploys, runs
 * and supervises it. The nested add and remove node listeners forward node events to
 * detectCriticalDivergenceOnNodeAsync, and they carry a null process instance id until run calls
 * setProcessInstanceId after runASync. The response and cancel listeners set flags that end run's
 * final polling loop. The monitoring listener caches the last progression event, which
 * processIsRunning reads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;
using evremex_csharp_driver_rest_app;
using evremex_csharp_driver_rest_listeners;
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_utils;
using evremex_csharp_utils_websocket;
using Newtonsoft.Json.Linq;
using NLog;
using static elvenex.IUCExample;

namespace elvenex
{
    public class Terrorist_Attack_Example : IUCExample
	{
        /// <summary>
        /// Receives add-node events from the usecase websocket channel and hands each node to the
        /// scenario's divergence check with Action.ADD. The driver and scenario come from the
        /// constructor. The instance id is filled in later, so an event that arrives before the
        /// process is run passes null.
        /// </summary>
        public class MyWSockAddNodeEventFunction : WSockAddNodeEvent
        {
            private RestDriver driver;
            private String processInstanceId;
            private IUCExample uc;

            public MyWSockAddNodeEventFunction(RestDriver driver, IUCExample uc)
            {
                this.driver = driver;
                this.uc = uc;
            }
            public override void onAddNodeEvent(addNodeEvent response)
            {
                Console.WriteLine("onAddNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, Action.ADD, driver, processInstanceId);
            }

            /// <summary>
            /// Called by run right after runASync returns the instance id; it is the only place
            /// processInstanceId is assigned.
            /// </summary>
            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }

        /// <summary>
        /// Same as the add-node listener, but for remove-node events, passing Action.REMOVE with
        /// the same late-set instance id.
        /// </summary>
        public class MyWSockRemoveNodeEventFunction : WSockRemoveNodeEvent
        {
            private RestDriver driver;
            private String processInstanceId;
            private IUCExample uc;

            public MyWSockRemoveNodeEventFunction(RestDriver driver, IUCExample uc)
            {
                this.driver = driver;
                this.uc = uc;
            }
            public override void onRemoveNodeEvent(removeNodeEvent response)
            {
                Console.WriteLine("onRemoveNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, Action.REMOVE, driver, processInstanceId);
            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }


        /// <summary>
        /// Handles progression events for the instance that run subscribes through
        /// subscribeExchangesByInstance. Each event replaces the cached one before any null check,
        /// so processIsRunning sees the latest event even when that event has no last exchange.
        /// </summary>
        public class MyMonitoringExchangeWSockFunction : WSockMonitoringExchangeProgressionEvent
        {
            monitoringProcessInstanceProgressionEvent currentProcessProgression;
            public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
            {
                Console.WriteLine("start of onReceiveMonitoringProcessInstanceProgressionEvent");
                Console.WriteLine("monitoring exchange received !!!");
                this.currentProcessProgression = mpipe;
                if (mpipe.monitoringInstanceProgression.lastExchange != null && mpipe.monitoringInstanceProgression.lastExchange.exchange != null)
                {
                    // Only IN_OUT exchanges are parsed; their in and Item messages are read as
                    // SOAP bodies.
                    if (mpipe.monitoringInstanceProgression.lastExchange.exchange.pattern == PatternType.IN_OUT)
                    {
                        XmlElement inHumanTask = SOAPSender.ParseSoapMsgAndGetBody(mpipe.monitoringInstanceProgression.lastExchange.exchange.@in);
                        XmlElement outHumanTask = SOAPSender.ParseSoapMsgAndGetBody(mpipe.monitoringInstanceProgression.lastExchange.exchange.Item);
                        // NEUTRAL statuses and a null name are what get printed when neither
                        // message body holds a human task.
                        HumanTaskUtil.AchievedType achievedStatus = HumanTaskUtil.AchievedType.NEUTRAL;
                        HumanTaskUtil.AcceptanceType acceptanceStatus = HumanTaskUtil.AcceptanceType.NEUTRAL;
                        String name = null;
                        if (inHumanTask != null && HumanTaskUtil.isHumanTask(inHumanTask))
                        {
                            node task = HumanTaskUtil.getHumanTask(inHumanTask);
                            // The task is expected to have a "name" property; the lookup result is
                            // used without a null check.
                            name = PropertyUtil.findPropertyByName("name", task.property, false).value;
                            achievedStatus = HumanTaskUtil.getAchievedStatus(task);
                            acceptanceStatus = HumanTaskUtil.getAcceptanceStatus(task);
                        }
                        // The out message is read after the in message, so when both hold a human
                        // task, the out task's name and statuses overwrite the in task's values.
                        if (outHumanTask != null && HumanTaskUtil.isHumanTask(outHumanTask))
                        {
                            node task = HumanTaskUtil.getHumanTask(outHumanTask);
                            name = PropertyUtil.findPropertyByName("name", task.property, false).value;
                            achievedStatus = HumanTaskUtil.getAchievedStatus(task);
                            acceptanceStatus = HumanTaskUtil.getAcceptanceStatus(task);
                        }
                        Console.WriteLine("################### task name             = " + name);
                        Console.WriteLine("################### task achievedStatus   = " + achievedStatus.ToString());
                        Console.WriteLine("################### task acceptanceStatus = " + acceptanceStatus.ToString());
                    }
                }
                Console.WriteLine("end of onReceiveMonitoringProcessInstanceProgressionEvent");
            }

            /// <summary>
            /// Returns null until the first event arrives; processIsRunning treats null as still
            /// running.
            /// </summary>
            public monitoringProcessInstanceProgressionEvent getCurrentProcessProgression()
            {
                return currentProcessProgression;
            }
        }
        /// <summary>
        /// Set to true once a process response arrives on the admin user's websocket; run's final
        /// wait loop polls ProcessEnded. Only the setter can turn it back to false.
        /// </summary>
        public class MyProcessResponseWSockFunction : WSockProcessResponseFunction
        {
            bool processEnded;
            public bool ProcessEnded { get => processEnded; set => processEnded = value; }
            public override void onReceiveProcessResponse(sendASyncResponse response)
            {
                Console.WriteLine("process response received !!!");
                this.processEnded = true;
            }
        }
        /// <summary>
        /// Same pattern for cancellation. Either this flag or ProcessEnded ends run's wait loop.
        /// </summary>
        public class MyProcessCancelWSockFunction : WSockProcessCancelFunction
        {
            bool processCancel;
            public bool ProcessCancel { get => processCancel; set => processCancel = value; }
            public override void onCancel(cancel cancel)
            {
                Console.WriteLine("process cancel received !!!");
                this.processCancel = true;
            }
        }
        /// <summary>
        /// Registered among the admin user's task behaviours. It only logs each new task together
        /// with the id of the user held in the inherited user field.
        /// </summary>
        public class MyUserTodoListener : AppWSockTODOFunction
        {
            public override void onReceiveTask(AppTask newTask)
            {
                Console.WriteLine("receive new task: " + newTask.getId() + " for user: " + this.user.getId());
            }
        }

        /// <summary>
        /// Each constructor passes its connection settings unchanged to the IUCExample base;
        /// Program's createUsecase uses the options overload.
        /// </summary>
        public Terrorist_Attack_Example(string dns_address) : base(dns_address) { }
        public Terrorist_Attack_Example(vellafen.Program.IOptions options) : base(options) { }
        public Terrorist_Attack_Example(string configFile, int ignore) : base(configFile, ignore) { }
        public Terrorist_Attack_Example(string host, int rioda_port, int riose_port, int rioxo_port, int riota_port) : base(host, rioda_port, riose_port, rioxo_port, riota_port) { }

        /// <summary>
        /// Besides naming the collaboration when the usecase is loaded, this value goes into the
        /// objective modelNodeId suffix built in run, so changing it changes that query too.
        /// </summary>
        public override string getCollaborationName()
        {
            return "Egcersis3";
        }

        /// <summary>
        /// Used both to find the predefined usecase definition and in the modelNodeId suffix built
        /// in run.
        /// </summary>
        public override string getKnowledgeSpaceName()
        {
            return "Synchronized terrorist attack Albi";
        }

        /// <summary>
        /// Returns true only after every step has completed; with no Objective nodes it throws
        /// instead of returning false. Steps run strictly in order, and the pauses use
        /// Thread.Sleep, which blocks the thread rather than yielding it.
        /// </summary>
        public override async Task<bool> run()
        {
            // Sets the NLog configuration so that all loggers write Debug and higher levels to the
            // console.
            LogManager.Setup().LoadConfiguration(builder => {
                builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteToConsole();
            });
            // The driver acts as the default admin; the same admin's node id is used later to find
            // the AppUser.
            RestDriver driver = createRestDriver(SystemUser.DEFAULT_ADMIN);

            Console.WriteLine("Rest driver version: " + driver.getVersion());
            Console.WriteLine("Rest driver creation date: " + driver.getCreationDate());
            Console.WriteLine("Rest driver unity compatiblity version: " + driver.getUnityVersion());
            Thread.Sleep(2000);

            //**************************************************************************************************
            //*** Usecase loading													            	            *******
            //**************************************************************************************************
            Console.WriteLine("\n\nLoad usecase:");
            // The definition is found by the knowledge space name and loaded under the
            // collaboration name. The returned context is kept for the websocket listeners
            // registered later.
            completeUsecaseDefinition usecaseDefinition = await driver.metaModelDriver.findPredefinedUsecaseDefinitionByName(getKnowledgeSpaceName());
            UsecaseContext usecaseContext = await driver.metaModelDriver.loadUsecase(usecaseDefinition, getCollaborationName(), false);
            Console.WriteLine("\tusecase loaded");

            //**************************************************************************************************
            //** EVREMEX FC CESSIM EVENT API usecase based code										                *******
            //**************************************************************************************************
            Console.WriteLine("\n\nEvent API:");
            // Every JSON-connector sensor found is started, not only the one that sends events.
            RealSensor[] sensors = await driver.eventDriver.findSensorsByProtocol(Protocol.JSON_Connector);
            await driver.eventDriver.startSensors(sensors);
            // This requires a sensor named "Frame Sensor 1" among the JSON connector sensors, because
            // the result is used without a null check.
            RealSensor frameSensor1 = RealSensorHelper.findRealSensorByName("Frame Sensor 1", sensors);
            Console.WriteLine("\tSend smoke event to: " + frameSensor1.getName());
            // Two readings with smoke false are sent, then, after a one-second pause, one with
            // smoke true, all at the same point.
            await driver.eventDriver.sendEventOnJSONConnector(frameSensor1,
              new position1() { Item = new point() { latitude = 43.928417f, longitude = 2.1427176f } },
              null,
              null,
              new dataSmoke() { value = false });
            await driver.eventDriver.sendEventOnJSONConnector(frameSensor1,
              new position1() { Item = new point() { latitude = 43.928417f, longitude = 2.1427176f } },
              null,
              null,
              new dataSmoke() { value = false });
            Thread.Sleep(1000);
            await driver.eventDriver.sendEventOnJSONConnector(frameSensor1,
              new position1() { Item = new point() { latitude = 43.928417f, longitude = 2.1427176f } },
              null,
              null,
              new dataSmoke() { value = true });
            Console.WriteLine("\tevent api done");
            //**************************************************************************************************
            //**		EVREMEX FC CESS Model API usecase based code													    ***********
            //**************************************************************************************************
            Console.WriteLine("\n\n-------Wait Objectives 8s (jenkins test) ---------");
            Thread.Sleep(8000);
            Console.WriteLine("\tquery");
            // Returns instance nodes whose geolocation string contains 'itemView'. Only the counts
            // are printed, and a null node or edge array counts as 0.
            genericModel result_query = await driver.modelDriver.query("match (n:instance) where n.geolocation contains 'itemView' return n");
            Console.WriteLine("\t=> nodes: " + (result_query.node != null ? result_query.node.Length : 0) + " -  edges: " + (result_query.edge != null ? result_query.edge.Length : 0));
            Console.WriteLine("\t=> query realized");
            Console.WriteLine("\tmodel api done");

            //*****************************************************************************************************
            //**		EVREMEX FC CESS async task management ws_TODO_update event
            //*****************************************************************************************************
            await driver.appUserTaskDriver.refreshUsers();
            // Looked up after refreshUsers. The result is used without a null check, so the admin
            // must be among the refreshed users.
            AppUser adminUser = driver.appUserTaskDriver.findUserById(SystemUser.DEFAULT_ADMIN.getNodeId());
            MyProcessResponseWSockFunction myProcessResponseWSockFunction = new MyProcessResponseWSockFunction();
            MyProcessCancelWSockFunction myProcessCancelWSockFunction = new MyProcessCancelWSockFunction();
            // Behaviours are attached before login. The response and cancel listeners are also
            // kept in locals because their flags drive the final wait loop.
            adminUser.affectTaskBehaviours(new List<AppWSockUserFunction> { new MyUserTodoListener(), myProcessResponseWSockFunction, myProcessCancelWSockFunction });
            await adminUser.login();
            // This first to-do list is only counted; it is refreshed again after the process has
            // started.
            List<AppTask> taskList = await adminUser.refreshTodoList();
            Console.WriteLine("\tnumber of tasks: " + taskList.Count);

            //*****************************************************************************************************
            //**		EVREMEX FC CESS Process API usecase based code											    **************
            //*****************************************************************************************************
            MyWSockAddNodeEventFunction addNodeEventFunction = new MyWSockAddNodeEventFunction(driver, this);
            // Both node listeners are added before startWSockUsecaseChannel. They get the driver
            // and this scenario, but their instance id stays null until after runASync.
            usecaseContext.addWSockFunction(addNodeEventFunction);
            MyWSockRemoveNodeEventFunction removeNodeEventFunction = new MyWSockRemoveNodeEventFunction(driver, this);
            usecaseContext.addWSockFunction(removeNodeEventFunction);
            usecaseContext.startWSockUsecaseChannel();


            Console.WriteLine("\n\nProcess API:");
            // Fetches every node typed Objective in the collaborative-model namespace; a null or
            // empty result leads to the exception in the else branch.
            node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.evremex/collaborative-model") });
            Console.WriteLine("\tobjectives: " + (objectives != null ? objectives.Length : 0));

            if (objectives != null && objectives.Length > 0)
            {

                //**************************************************************************************************
                //**		EVREMEX FC CESS Process API					  --> deduce
                //**																	   --> deploy
                //**																	   --> run/ asyn
                //**																	   --> supervise*****************
                //**************************************************************************************************

                Console.WriteLine("\tStart process deduction... ");
                // Only the first deduction report is used, and below only the first Process node
                // of its model; each must exist, or indexing throws.
                deductionReport[] deductionReports = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
                Console.WriteLine("\tprocess deduction achieved");
                deductionResult deductionResult = deductionReports[0].Item;
                Console.WriteLine("\tDeploy process... ");
                genericModel deductionResultModel = deductionResult.genericModel;
                node[] deductionProcesses = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.evremex/collaborative-model"), deductionResultModel);
                node processNode = deductionProcesses[0];

                //affect estimated position
                node[] taskNodes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Task", "http://fr.ixvitor.evremex/collaborative-model"), deductionResultModel);
                Thread.Sleep(1000);
                // Gives each deduced Task the geolocation of an Actuality or Potentiality that its
                // objective Treats or Prevents. The objective comes from the first Created_By
                // edge's "satisfies" JSON array. Tasks with no Created_By edge, or whose edge
                // lacks "satisfies", keep their geolocation.
                foreach (node task in taskNodes)
                {
                    nodeBrokenEdge[] createdByEdgesOfTask = GenericModelUtil.getBrokenEdgesByType(new XmlQualifiedName("Created_By", "http://fr.ixvitor.evremex/collaborative-model"), task);
                    if (createdByEdgesOfTask.Length > 0)
                    {
                        nodeBrokenEdge createBy = createdByEdgesOfTask[0];
                        property satisfiesProperty = PropertyUtil.findPropertyByName("satisfies", createBy.edge.property, false);
                        if (satisfiesProperty != null)
                        {
                            List<List<property>> table = PropertyUtil.convertJSONArrayToTable(JArray.Parse(satisfiesProperty.value));
                            // The first row of the satisfies table must hold an "id" property. The
                            // id is suffixed with "_c__" plus the regex-friendly collaboration
                            // name and "_k__" plus the regex-friendly knowledge space name,
                            // forming modelNodeId as id_c__<collaboration>_k__<knowledge space>.
                            string objectiveModelNodeId = PropertyUtil.findPropertyByName("id", table[0].ToArray(), false).value;
                            objectiveModelNodeId = objectiveModelNodeId + "_c__" + RegExpHelper.toRegexFriendlyName(getCollaborationName()) + "_k__" + RegExpHelper.toRegexFriendlyName(getKnowledgeSpaceName());
                            // Labels and relation types are back-quoted names from
                            // QNameUtil.collab. The query must match at least one node, and the
                            // first match's geolocation is copied onto the Task node object in the
                            // deduction model.
                            node apNode = (await driver.modelDriver.query("match (o:`" + QNameUtil.collab("Objective") + "` { modelNodeId: "+ "\"" + objectiveModelNodeId + "\"" + "} )-[c:`" + QNameUtil.collab("Treats") + "`|`" + QNameUtil.collab("Prevents") + "` ]->(ap) where ap:`" + QNameUtil.collab("Actuality") + "` or ap:`" + QNameUtil.collab("Potentiality") + "` return ap")).node[0];
                            task.geolocation = apNode.geolocation;
                        }
                    }
                }
                // Deployment returns the endpoint address that the run request targets.
                DeployResult deployResult = await driver.processDriver.deploy(processNode);
                // The request names the process by its node id and its "name" property, with a
                // fresh empty header context.
                RunProcessRequest runRequest = new RunProcessRequest()
                {
                    sampledProcess = new sampledProcess()
                    {
                        id = processNode.id,
                        name = PropertyUtil.findPropertyByName("name", processNode.property, false).value
                    },
                    endpointAddress = deployResult.endpointAddress,
                    requestHeaderContext = new RequestHeaderContext()
                };
                // This is printed before runASync and supervise are called.
                Console.WriteLine("\tprocess surpervised");

                // Starts the process asynchronously with a null second argument and returns the
                // instance id that every later call uses.
                string processInstanceId = await driver.processDriver.runASync(runRequest, null);
                // Set right after the id is known; node events received earlier carried a null id.
                addNodeEventFunction.setProcessInstanceId(processInstanceId);
                removeNodeEventFunction.setProcessInstanceId(processInstanceId);
                Console.WriteLine("\tprocess started");
                await driver.processDriver.supervise(processInstanceId);
                Console.WriteLine("processInstanceId = " + processInstanceId);

                //**************************************************************************************************
                //**		EVREMEX FC CESS Process API  --> exchangesByInstanceId 	    	                *******
                //**************************************************************************************************
                MyMonitoringExchangeWSockFunction myMonitoringWSockFunction = new MyMonitoringExchangeWSockFunction();
                // The subscription is made before the snapshot of existing exchanges, which is
                // only counted.
                await driver.processDriver.subscribeExchangesByInstance(processInstanceId, myMonitoringWSockFunction);
                Console.WriteLine("\tsubscription achieved");
                exchange[] exchanges = await driver.processDriver.exchangesByInstance(processInstanceId);
                Console.WriteLine("\texisting exchanges: " + exchanges.Length);

                //**************************************************************************************************
                //**						EVREMEX FC CESS Task API Usecase    			                    *******
                //**************************************************************************************************
                taskList = await adminUser.refreshTodoList();
                Console.WriteLine("\tnumber of tasks: " + taskList.Count);
                // This call can change the cached progression event, as noted in processIsRunning.
                Console.WriteLine("\tprocessIsRunning: " + processIsRunning(myMonitoringWSockFunction));
                // No more than nbTask tasks are marked COMPLETED. A task whose update throws is
                // logged and not counted.
                int nbTask = 1;
                // With nbTask = 1, the first successful update makes i equal 1 and the loop
                // breaks; tasks already COMPLETED are skipped without counting.
                int i = 0;
                foreach (var task in taskList)
                {
                    if (task.status != StatusType1.COMPLETED)
                    {
                        try
                        {
                            // The update is awaited, so a failure on the server reaches the catch.
                            await adminUser.updateTask(task, StatusType1.COMPLETED);
                            Console.WriteLine("update task: " + task.getTask().name);
                            // Prints the count before it is incremented, for example "0 >=  1"
                            // after the first update.
                            Console.WriteLine(i + " >=  " + nbTask);
                            i++;
                            if (i >= nbTask) break;
                        }
                        catch (Exception ex)
                        {
                            // Only the message is printed, and the loop goes on to the next task.
                            Console.WriteLine("Warning!!!: " + ex.Message);
                        }
                    }
                }

                //**************************************************************************************************
                //**		EVREMEX FC CESS PUSH a new Actuality node
                //**************************************************************************************************
                Console.WriteLine("\tpush model");
                // Each run adds an Actuality node with a fresh UUID id.
                await driver.modelDriver.push(new genericModel()
                {
                    node = new node[] { new node() { id = "node-" + Util.generateUUID(), status = new statusType[1], type = new XmlQualifiedName("Actuality", "http://fr.ixvitor.evremex/collaborative-model"), property = new property[] { new property() { name = "name", value = "Actuality_1" } } } }
                });
                // Polls every 15 seconds with no time limit, ending only when a response or cancel
                // event has set one of the flags. The exchanges fetched in each pass are
                // discarded.
                while (!myProcessResponseWSockFunction.ProcessEnded && !myProcessCancelWSockFunction.ProcessCancel)
                {
                    Console.WriteLine("Wait detection achieved !!!");
                    Console.WriteLine("Wait 15000 !!!");
                    Thread.Sleep(15000);
                    await driver.processDriver.exchangesByInstance(processInstanceId);
                }
                Console.WriteLine("\tprocess ended or cancelled");

                // Deletes the instance once it has ended or been cancelled; an exception earlier
                // in the branch skips this.
                await driver.processDriver.delete(processInstanceId);
            }
            else
            {
                // No Objective nodes means nothing can be deduced, so the scenario fails here.
                throw new Exception("No objectives found !!!");
            }

            Console.WriteLine("Usecase successfull !!!");
            return true;
        }
        /// <summary>
        /// Running means no event has arrived yet, or the cached status is INSTANCEEXECUTING or
        /// PENDING.
        /// </summary>
        private bool processIsRunning(MyMonitoringExchangeWSockFunction myMonitoringWSockFunction)
        {
            // When currentStep equals totalSteps, this writes INSTANCETERMINATED into the cached progression
            // event, which changes what the next check reads.
            if (myMonitoringWSockFunction.getCurrentProcessProgression() != null && myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.currentStep == myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.totalSteps)
                myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus = ProcessStatusType.INSTANCETERMINATED;
            // Example: with currentStep 3 and totalSteps 3, the status was just set to
            // INSTANCETERMINATED, so neither running status matches and the result is false.
            if (myMonitoringWSockFunction.getCurrentProcessProgression() == null ||
              myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.INSTANCEEXECUTING ||
              myMonitoringWSockFunction.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.PENDING)
                return true;

            // Any other status, including INSTANCETERMINATED, counts as not running.
            return false;
        }
    }
}
