/*
 * Runs a scripted crisis scenario through a REST driver created for the default admin. It loads a
 * predefined usecase, pushes one Potentiality node, queries Potential nodes, sends a smoke event
 * through a JSON connector sensor and logs the admin in with task listeners. When Objective nodes
 * exist, it also deduces, deploys, runs and supervises a process. The nested listener classes are
 * the callbacks. The node add and remove listeners pass each change to
 * detectCriticalDivergenceOnNodeAsync with the running instance id. The response, cancel and
 * monitoring listeners store a flag or the latest event, which run's polling loops read until the
 * process finishes and its instance is deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using fr_ixvitor_evremex_model;
using vellafen;
using evremex_csharp_driver_rest;
using evremex_csharp_driver_rest_app;
using evremex_csharp_driver_rest_listeners;
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_utils;
using evremex_csharp_utils_websocket;

namespace elvenex
{
    /// <summary>
    /// Ties the base example to one collaboration name and one knowledge space name. Every
    /// constructor only forwards its arguments to the base.
    /// </summary>
    public class WELVIREL_PRIBENIA_Crisis_Example : IUCExample
    {
        public WELVIREL_PRIBENIA_Crisis_Example(string dns_address) : base(dns_address)
        {

        }

        public WELVIREL_PRIBENIA_Crisis_Example(Program.IOptions options) : base(options)
        {

        }

        public WELVIREL_PRIBENIA_Crisis_Example(string configFile, int ignore) : base(configFile, ignore)
        {

        }

        public WELVIREL_PRIBENIA_Crisis_Example(string host, int rioda_port, int riose_port, int rioxo_port, int riota_port) : base(host, rioda_port, riose_port, rioxo_port, riota_port)
        {

        }

        /// <summary>
        /// run passes this to loadUsecase as the collaboration that the predefined usecase is
        /// loaded into.
        /// </summary>
        public override String getCollaborationName()
        {
            return "R-IO Suite WorkSpace";
        }

        /// <summary>
        /// run uses this as the lookup key for findPredefinedUsecaseDefinitionByName, so it selects
        /// which usecase definition the whole scenario runs on.
        /// </summary>
        public override String getKnowledgeSpaceName()
        {
            return "WELVIREL PRIBENIA Crisis";
        }

        /// <summary>
        /// Logs each task delivered to the user whose behaviours include this listener. run adds it
        /// to the admin's behaviours before login.
        /// </summary>
        public class MyUserTodoListener : AppWSockTODOFunction
        {

            public MyUserTodoListener() : base()
            {
            }

            public override void onReceiveTask(AppTask newTask)
            {
                Console.WriteLine("receive new task: " + newTask.getId() + " for user: " + user.getId());
            }
        }

        /// <summary>
        /// Holds only the latest progression event: each callback replaces the previous one.
        /// processIsRunning reads this from run's polling loop.
        /// </summary>
        public class MyMonitoringExchangeWSockFunction : WSockMonitoringExchangeProgressionEvent
        {
            private monitoringProcessInstanceProgressionEvent currentProcessProgression;

            public MyMonitoringExchangeWSockFunction() : base()
            {
            }

            public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
            {
                Console.WriteLine("monitoring exchange received !!!");
                currentProcessProgression = mpipe;
            }

            /// <summary>
            /// Returns null until the first monitoring event has arrived, which processIsRunning
            /// treats as still running.
            /// </summary>
            public monitoringProcessInstanceProgressionEvent getCurrentProcessProgressionEvent()
            {
                return currentProcessProgression;
            }
        }

        /// <summary>
        /// The callback only ever sets the flag to true, on the first process response received.
        /// run's final wait loop ends as soon as this flag or the cancel flag is set.
        /// </summary>
        public class MyProcessResponseWSockFunction : WSockProcessResponseFunction
        {
            private bool processEnded;

            public MyProcessResponseWSockFunction() : base()
            {

            }

            public bool ProcessEnded
            {
                get { return processEnded; }
                set { processEnded = value; }
            }

            public override void onReceiveProcessResponse(sendASyncResponse response)
            {
                Console.WriteLine("process response received !!!");
                this.processEnded = true;
            }
        }

        /// <summary>
        /// Same pattern as the response listener, but it is raised by a cancel message. Either flag
        /// alone is enough to end run's final wait.
        /// </summary>
        public class MyProcessCancelWSockFunction : WSockProcessCancelFunction
        {
            private bool processCancel;

            public MyProcessCancelWSockFunction() : base()
            {

            }

            public bool ProcessCancel
            {
                get { return processCancel; }
                set { processCancel = value; }
            }

            public override void onCancel(cancel cancel)
            {
                Console.WriteLine("process cancel received !!!");
                this.processCancel = true;
            }
        }

        /// <summary>
        /// Sends every added node to the base class's divergence check, with the driver given at
        /// construction and the instance id stored by setProcessInstanceId. Until that setter runs,
        /// the id passed along is null.
        /// </summary>
        public class MyWSockAddNodeEventFunction : WSockAddNodeEvent
        {
            private RestDriver driver;
            private string processInstanceId;
            private IUCExample uc;

            public MyWSockAddNodeEventFunction(RestDriver driver, IUCExample uc) : base()
            {
                this.driver = driver;
                this.uc = uc;
            }

            public override void onAddNodeEvent(addNodeEvent response)
            {
                Console.WriteLine("onAddNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, IUCExample.Action.ADD, driver, processInstanceId);
            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }

        /// <summary>
        /// Mirror of the add listener for removed nodes. It reports the REMOVE action with the same
        /// driver and the same late-set instance id.
        /// </summary>
        public class MyWSockRemoveNodeEventFunction : WSockRemoveNodeEvent
        {
            private RestDriver driver;
            private string processInstanceId;
            private IUCExample uc;

            public MyWSockRemoveNodeEventFunction(RestDriver driver, IUCExample uc) : base()
            {
                this.driver = driver;
                this.uc = uc;
            }

            public override void onRemoveNodeEvent(removeNodeEvent response)
            {
                Console.WriteLine("onRemoveNodeEvent received !!!");
                uc.detectCriticalDivergenceOnNodeAsync(response.node, IUCExample.Action.REMOVE, driver, processInstanceId);

            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }
        }

        /// <summary>
        /// Steps run in a fixed order: load usecase, model API, node channel, event API, user
        /// tasks, then the process section. The only return is true at the end, and a failing await
        /// ends the method by exception.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> run()
        {
            RestDriver driver = createRestDriver(SystemUser.DEFAULT_ADMIN);
            Console.WriteLine("Rest driver version: " + driver.getVersion());
            Console.WriteLine("Rest driver creation date: " + driver.getCreationDate());
            Console.WriteLine("Rest driver unity compatiblity version: " + driver.getUnityVersion());
            // Blocks the calling thread for two seconds before the usecase is looked up and
            // loaded.
            Thread.Sleep(2000);

            Console.WriteLine("\n\nLoad usecase:");
            fr_ixvitor_evremex_model.completeUsecaseDefinition predefinedUC = await driver.metaModelDriver.findPredefinedUsecaseDefinitionByName(getKnowledgeSpaceName());
            // The returned context is needed later to register the node listeners and start their
            // channel.
            UsecaseContext context = await driver.metaModelDriver.loadUsecase(predefinedUC, getCollaborationName(), false);
            Console.WriteLine("\tusecase loaded");
            Console.WriteLine("\n\nModel API:");
            Console.WriteLine("\tpush model");
            await driver.modelDriver.push(new fr_ixvitor_evremex_model.genericModel
            {
                node = new fr_ixvitor_evremex_model.node[]
                {
                new fr_ixvitor_evremex_model.node
                {
                // A freshly generated UUID in the id keeps each run's pushed node distinct from
                // nodes pushed by earlier runs.
                id = "node-" + Util.generateUUID(),
                status = new fr_ixvitor_evremex_model.statusType[1],
                type = new XmlQualifiedName("Potentiality", "http://fr.ixvitor.evremex/collaborative-model"),
                property = new fr_ixvitor_evremex_model.property[]{ new fr_ixvitor_evremex_model.property()
                    {
                    // The node's only property is name = Risk_1. The status array has one element
                    // holding the enum's default value.
                    name = "name",
                    value = "Risk_1" }}}
                }
            });
            Console.WriteLine("\tmodel pushed");

            Console.WriteLine("\ttest query");
            await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Potential", "http://fr.ixvitor.evremex/collaborative-model") }, null, statusType.all);
            // Only this query's result is printed. Its node and edge arrays may be null.
            fr_ixvitor_evremex_model.genericModel newGenericModel = await driver.modelDriver.query("match (n:instance:`{http://fr.ixvitor.evremex/collaborative-model}Potential`) return n");
            // Null arrays are counted as zero, so an empty result prints "nodes: 0 - edges: 0"
            // instead of throwing.
            Console.WriteLine("\t=> nodes: " + (newGenericModel.node == null ? 0 : newGenericModel.node.Length) + " -  edges: " + (newGenericModel.edge == null ? 0 : newGenericModel.edge.Length));
            Console.WriteLine("\t=> query realized");
            Console.WriteLine("\tmodel api done");

            MyWSockAddNodeEventFunction myAddNodeEventFunction = new MyWSockAddNodeEventFunction(driver, this);
            // Both node listeners are added to the context before the channel starts below.
            context.addWSockFunction(myAddNodeEventFunction);

            MyWSockRemoveNodeEventFunction myRemoveNodeEventFunction = new MyWSockRemoveNodeEventFunction(driver, this);
            context.addWSockFunction(myRemoveNodeEventFunction);

            // From here on, node additions and removals reach the listeners. This includes nodes
            // created later by the running process.
            context.startWSockUsecaseChannel();
            Console.WriteLine("\n\nEvent API:");
            RealSensor[] sensors = await driver.eventDriver.findSensorsByProtocol(Protocol.JSON_Connector);
            // Every JSON connector sensor found is started here, and the same whole array is
            // stopped after the single event is sent.
            await driver.eventDriver.startSensors(sensors);
            // The first JSON connector sensor receives the smoke event. With no such sensor, sensors[0]
            // throws after startSensors has already run.
            RealSensor remoteSensor = sensors[0];

            Console.WriteLine("\tSend smoke event to: " + remoteSensor.getName());
            // The event carries a point position (latitude 0.44, longitude 0.63) and a smoke value
            // of true. The two null arguments are left unset.
            await driver.eventDriver.sendEventOnJSONConnector(remoteSensor, new fr_ixvitor_evremex_model.position1 { Item = new fr_ixvitor_evremex_model.point { latitude = 0.44f, longitude = 0.63f } }, null, null, new fr_ixvitor_evremex_model.dataSmoke { value = true });

            await driver.eventDriver.stopSensors(sensors);
            Console.WriteLine("\tevent api done");

            Console.WriteLine("\n\nUserTask API:");
            await driver.appUserTaskDriver.refreshUsers();
            // The lookup is made against the user list that refreshUsers just reloaded. The admin
            // is matched by the default admin's node id.
            AppUser admin = driver.appUserTaskDriver.findUserById(SystemUser.DEFAULT_ADMIN.getNodeId());
            List<AppWSockUserFunction> wSockUserFunctions = new List<AppWSockUserFunction>();
            wSockUserFunctions.Add(new MyUserTodoListener());

            MyProcessResponseWSockFunction receivedProcessEndedFunction = new MyProcessResponseWSockFunction();
            wSockUserFunctions.Add(receivedProcessEndedFunction);

            MyProcessCancelWSockFunction receivedProcessCancelEndedFunction = new MyProcessCancelWSockFunction();
            wSockUserFunctions.Add(receivedProcessCancelEndedFunction);

            admin.affectTaskBehaviours(wSockUserFunctions);
            await admin.login(true);
            // The task count printed here is taken before any process has run.
            List<AppTask> adminTasks = await admin.refreshTodoList();
            Console.WriteLine("\tnumber of tasks: " + adminTasks.Count);

            Console.WriteLine("\n\nProcess API:");
            // Reads every Objective node in the model, whatever its status, to seed the deduction
            // below.
            fr_ixvitor_evremex_model.node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.evremex/collaborative-model") }, null, statusType.all);
            Console.WriteLine("\tobjectives: " + (objectives != null ? objectives.Length : 0));
            // Deduction, deployment and the run happen only when at least one Objective node
            // exists. Otherwise the scenario skips straight to the final messages.
            if ((objectives != null) && (objectives.Length > 0))
            {
                Console.WriteLine("\tStart process deduction... ");
                // A single SatisfactionStrategy is built over all the objectives at once.
                fr_ixvitor_evremex_model.deductionReport[] results = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
                Console.WriteLine("\tprocess deduction achieved");
                // Only the first deduction report is used; its Item is the deduction result
                // holding the generated model.
                fr_ixvitor_evremex_model.deductionResult deductionResult = results[0].Item;
                Console.WriteLine("\tDeploy process... ");
                fr_ixvitor_evremex_model.genericModel genericModel = deductionResult.genericModel;
                fr_ixvitor_evremex_model.node[] processes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.evremex/collaborative-model"), genericModel);
                // The first Process node of the deduced model is the one deployed and run.
                fr_ixvitor_evremex_model.node processNode = processes[0];
                fr_ixvitor_evremex_model.DeployResult result = await driver.processDriver.deploy(processNode);
                // The sampled process takes its id and name from the process node. The endpoint
                // comes from the deploy result.
                RunProcessRequest request = new RunProcessRequest
                {
                    sampledProcess = new fr_ixvitor_evremex_model.sampledProcess
                    {
                        id = processNode.id,
                        name = PropertyUtil.findPropertyByName("name", processNode.property, false).value
                    },
                    endpointAddress = result.endpointAddress,
                    requestHeaderContext = new RequestHeaderContext()
                };

                Console.WriteLine("\tprocess surpervised");
                // runASync returns the instance id without waiting for the process to finish.
                String processInstanceId = await driver.processDriver.runASync(request, null);
                // The node listeners receive the id only now, so node events that arrive before
                // this point carry a null instance id.
                myAddNodeEventFunction.setProcessInstanceId(processInstanceId);
                myRemoveNodeEventFunction.setProcessInstanceId(processInstanceId);

                Console.WriteLine("\tprocess started");
                // Supervision starts after the run has begun, using the instance id just returned.
                await driver.processDriver.supervise(processInstanceId);

                MyMonitoringExchangeWSockFunction myMonitoringWSockFunction = new MyMonitoringExchangeWSockFunction();
                // After subscribing, each progression event for this instance replaces the one
                // stored in the monitoring listener.
                await driver.processDriver.subscribeExchangesByInstance(processInstanceId, myMonitoringWSockFunction);
                Console.WriteLine("\tsubscription achieved");
                fr_ixvitor_evremex_model.exchange[] exchanges = await driver.processDriver.exchangesByInstance(processInstanceId);
                // Lists exchanges already recorded for the instance. A null array here would
                // throw.
                Console.WriteLine("\texisting exchanges: " + exchanges.Length);

                while (processIsRunning(myMonitoringWSockFunction))
                {
                    adminTasks = await admin.refreshTodoList();
                    Console.WriteLine("\tnumber of tasks: " + adminTasks.Count);
                    Console.WriteLine("\tprocessIsRunning: " + processIsRunning(myMonitoringWSockFunction));
                    foreach (AppTask task in adminTasks)
                    {
                        if (task.status != fr_ixvitor_evremex_model.StatusType1.ONGOING)
                        {
                            await admin.updateTask(task, fr_ixvitor_evremex_model.StatusType1.ONGOING);
                        }
                    }
                    Thread.Sleep(500);
                }

                // Even after monitoring reports the end, the run waits one more second. It then
                // polls every 500 ms until a process response or a cancel has been received.
                Thread.Sleep(1000);
                while (!receivedProcessEndedFunction.ProcessEnded && !receivedProcessCancelEndedFunction.ProcessCancel)
                {
                    Console.WriteLine("Wait detection achieved !!!");
                    Thread.Sleep(500);
                }

                Console.WriteLine("\tprocess ended or cancelled");
                // The instance is deleted only after one of those two flags is set.
                await driver.processDriver.delete(processInstanceId);
            }
            Console.WriteLine("\tprocess api done");

            Console.WriteLine("WELVIREL PRIBENIA CRISIS FINISHED !!!");

            return true;
        }

        /// <summary>
        /// Reads the listener's latest event. When currentStep equals totalSteps, it overwrites the
        /// stored status with INSTANCETERMINATED, so the second check returns false. Example: step
        /// 3 of 3 returns false, while step 2 of 3 with status EXECUTING returns true. If no event
        /// has arrived yet, or the event has no progression, it returns true, so run keeps polling.
        /// Only PAUSED and EXECUTING count as running; any other status returns false.
        /// </summary>
        private bool processIsRunning(MyMonitoringExchangeWSockFunction myMonitoringWSockFunction)
        {
            if (myMonitoringWSockFunction.getCurrentProcessProgressionEvent() != null && myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression != null && myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression.currentStep == myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression.totalSteps)
            {
                myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression.processStatus = fr_ixvitor_evremex_model.ProcessStatusType.INSTANCETERMINATED;
            }

            if (myMonitoringWSockFunction.getCurrentProcessProgressionEvent() == null || myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression == null || myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression.processStatus == fr_ixvitor_evremex_model.ProcessStatusType.INSTANCEPAUSED || myMonitoringWSockFunction.getCurrentProcessProgressionEvent().monitoringInstanceProgression.processStatus == fr_ixvitor_evremex_model.ProcessStatusType.INSTANCEEXECUTING)
            {
                return true;
            }
            return false;
        }
    }
}
