using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;
using evremex_csharp_driver_rest_app;
using evremex_csharp_driver_rest_listeners;
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace tests
{
    /// <summary>
    /// The library calls that no scenario makes, against the stand-in, and the clients of several
    /// users at once, against a server of the test's own.
    /// </summary>
    [Collection("stand-in")]
    public class DriverTests
    {
        /// <summary>
        /// Node and edge types are qualified names in this namespace; equality checks such as the
        /// one on getEdgeById compare both the local name and the namespace.
        /// </summary>
        private const string COLLAB = "http://fr.ixvitor.evremex/collaborative-model";
        private readonly StandInFixture standIn;
        /// <summary>
        /// The login "admin" is the one the monitoring test later looks up with findUserById;
        /// addUsecaseContext calls in the tests change this object.
        /// </summary>
        private readonly SystemUser user = new SystemUser("admin", "admin", "admin");

        public DriverTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Builds a minimal node of the given type in COLLAB with one property, name, set to the
        /// id.
        /// </summary>
        private static node Node(string id, string type)
        {
            return new node { id = id, type = new XmlQualifiedName(type, COLLAB), property = new[] { new property { name = "name", value = id } } };
        }

        /// <summary>
        /// Keeps only the first remove-node event from the websocket channel, because TrySetResult
        /// ignores later results instead of throwing. RunContinuationsAsynchronously keeps the
        /// awaiting test from running on the thread that delivers the event.
        /// </summary>
        private class RemovedNodes : WSockRemoveNodeEvent
        {
            public TaskCompletionSource<removeNodeEvent> Received = new TaskCompletionSource<removeNodeEvent>(TaskCreationOptions.RunContinuationsAsynchronously);

            public override void onRemoveNodeEvent(removeNodeEvent response)
            {
                Received.TrySetResult(response);
            }
        }

        /// <summary>
        /// A monitoring listener on its own port under the "monitoring" path. Its callbackAddress
        /// is set to the loopback URL with a trailing slash, and the test both posts to it directly
        /// and hands the listener to runASync.
        /// </summary>
        private class Progressions : MonitoringExchangeListener
        {
            public TaskCompletionSource<monitoringProcessInstanceProgressionEvent> Received = new TaskCompletionSource<monitoringProcessInstanceProgressionEvent>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Progressions(int port) : base(port, "monitoring")
            {
                callbackAddress = "http://127.0.0.1:" + port + "/monitoring/";
            }

            /// <summary>
            /// Only the first progression is kept; the test asserts on that one.
            /// </summary>
            public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
            {
                Received.TrySetResult(mpipe);
            }
        }

        [Fact]
        public async Task PushpullPublishesAndReloadReturnsTheModel()
        {
            RestDriver driver = await standIn.LoadUsecase("Aude Flooding", user);
            // pushpull sends the pushed node and gets the model back, which holds both the new
            // node and af-obj-1 from the loaded use case.
            genericModel pulled = await driver.modelDriver.pushpull(new genericModel { node = new[] { Node("pushed-actuality", "Actuality") } });
            Assert.Contains(pulled.node, n => n.id == "pushed-actuality" && n.type.Name == "Actuality");
            Assert.Contains(pulled.node, n => n.id == "af-obj-1");

            genericModel reloaded = await driver.modelDriver.reload();
            // Assert.Equal on the two id sequences also checks their order, so reload must list
            // the nodes in the same order that pushpull returned them.
            Assert.Equal(pulled.node.Select(n => n.id), reloaded.node.Select(n => n.id));
        }

        [Fact]
        public async Task EdgesAndNodesAreReadAndRemoved()
        {
            RestDriver driver = await standIn.LoadUsecase("Aude Flooding", user);
            Assert.Equal(new XmlQualifiedName("Concerns", COLLAB), (await driver.modelDriver.getEdgeById("af-e-1")).type);
            // An unknown edge id gives null, not an exception.
            Assert.Null(await driver.modelDriver.getEdgeById("no-such-edge"));

            // The listener is added and the channel started before the push and the removal, so
            // the remove event cannot arrive before anything is listening for it.
            RemovedNodes removedNodes = new RemovedNodes();
            user.getUsecaseContext().addWSockFunction(removedNodes);
            user.getUsecaseContext().startWSockUsecaseChannel();
            // An edge with only an id and a type, with no source or target, is pushed here so that
            // removeEdgeById has something to remove below.
            await driver.modelDriver.pushpull(new genericModel { node = new[] { Node("node-to-remove", "Potentiality") }, edge = new[] { new edge { id = "edge-to-remove", type = new XmlQualifiedName("Concerns", COLLAB) } } });

            Assert.Equal("node-to-remove", (await driver.modelDriver.removeNodeById("node-to-remove")).id);
            Assert.Null(await driver.modelDriver.getNodeById("node-to-remove"));
            // The event arrives separately from the call's reply. WaitAsync throws
            // TimeoutException after 30 s, which fails the test.
            Assert.Equal("node-to-remove", (await removedNodes.Received.Task.WaitAsync(TimeSpan.FromSeconds(30))).node.id);
            // A second removal of the same node throws. ThrowsAsync<Exception> requires exactly
            // Exception, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => driver.modelDriver.removeNodeById("node-to-remove"));

            Assert.Equal("edge-to-remove", (await driver.modelDriver.removeEdgeById("edge-to-remove")).id);
            Assert.Null(await driver.modelDriver.getEdgeById("edge-to-remove"));
        }

        [Fact]
        public async Task IsSimulationFollowsTheProjectMode()
        {
            RestDriver driver = await standIn.LoadUsecase("Aude Flooding", user);
            Assert.False(driver.eventDriver.isSimulation());

            user.addUsecaseContext(new UsecaseContext("Simulated flooding", "Tests", "http://127.0.0.1", new node { property = new[] { new property { name = "mode", value = "Simulate" } } }, null));
            // The driver itself is unchanged, yet the answer turns true once the user gains a
            // context whose node has mode = Simulate. The answer therefore follows the user's
            // context, not state fixed when the driver was loaded.
            Assert.True(driver.eventDriver.isSimulation());
        }

        [Fact]
        public async Task UsersAtOnceEachSendTheirOwnCredentialsAndAnEmptyCatalogueHasNoUsecase()
        {
            // Each user's clients have a base path of the user's login; the server notes every
            // request whose credentials are another's.
            int port = StandInFixture.FreePort();
            // The handler runs on many requests at once, so the bag must be a concurrent
            // collection.
            ConcurrentBag<string> wrong = new ConcurrentBag<string>();
            WebApplication server = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:" + port });
            server.Run(async c =>
            {
                // The login is the first path segment. For example, "/user3/…" splits into "",
                // "user3", …, so index 1 gives "user3".
                string login = c.Request.Path.Value.Split('/')[1];
                // The expected header is rebuilt from the login alone, so a request that carries
                // any other user's token is recorded.
                if (c.Request.Headers.Authorization != "Basic " + new SystemUser(login, login, login).getToken())
                    wrong.Add(c.Request.Path.Value);
                // The canned answers are an empty use-case list for applicationContext, which
                // makes the lookup at the assertion below give null; an empty array for the node
                // search; and an empty object for everything else.
                await c.Response.WriteAsync(c.Request.Path.Value.EndsWith("applicationContext") ? "{\"usecases\":[]}" : c.Request.Path.Value.EndsWith("findNodesByTypesAndOrProperties") ? "[]" : "{}");
            });
            await server.StartAsync();
            try
            {
                // 8 users × 500 rounds × 3 calls gives 12,000 requests. Task.Run puts each user's
                // loop on the thread pool so that the loops overlap.
                await Task.WhenAll(Enumerable.Range(0, 8).Select(n => "user" + n).Select(login => Task.Run(async () =>
                {
                    string address = "http://127.0.0.1:" + port + "/" + login;
                    SystemUser loginUser = new SystemUser(login, login, login);
                    TasksDriverClient tasks = new TasksDriverClient(address, loginUser);
                    ModelsDriverClient models = new ModelsDriverClient(address, loginUser);
                    MetaModelsDriverClient metaModels = new MetaModelsDriverClient(address, address, loginUser);
                    for (int i = 0; i < 500; i++)
                    {
                        await tasks.getTodoList(new user { userId = login });
                        await models.getNodesByTypesAndOrProperties(new[] { new XmlQualifiedName("Objective", COLLAB) });
                        Assert.Null(await metaModels.findPredefinedUsecaseDefinitionByName("Aude Flooding"));
                    }
                })));
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion inside the loops
                // throws.
                await server.StopAsync();
            }
            // This check runs only after all the tasks have finished, so it covers every request.
            Assert.Empty(wrong);
        }

        [Fact]
        public async Task MonitoringExchangeListenerReceivesTheProgressionOfItsRun()
        {
            RestDriver driver = await standIn.LoadUsecase("WELVIREL PRIBENIA Crisis", user);
            node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(new[] { new XmlQualifiedName("Objective", COLLAB) });
            // The first deduction report's model supplies the Process node that is deployed and
            // run below.
            deductionReport[] reports = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
            node process = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", COLLAB), reports[0].Item.genericModel)[0];
            DeployResult deployed = await driver.processDriver.deploy(process);

            // The listener is started before runASync so that it can already receive when the run
            // begins.
            Progressions listener = new Progressions(StandInFixture.FreePort());
            listener.start();
            try
            {
                // A post with no notification message in it is refused, and the listener goes on.
                using (HttpClient http = new HttpClient())
                    Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsync(listener.callbackAddress, new StringContent("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body /></soapenv:Envelope>"))).StatusCode);
                string processInstanceId = await driver.processDriver.runASync(new RunProcessRequest { sampledProcess = new sampledProcess { id = process.id }, endpointAddress = deployed.endpointAddress, requestHeaderContext = new RequestHeaderContext() }, listener);
                await driver.appUserTaskDriver.refreshUsers();
                // The refresh fills the user list that findUserById searches, and the admin's
                // first TO_DO task is then moved to ONGOING. The progression awaited below is
                // expected to follow from that update.
                AppUser admin = driver.appUserTaskDriver.findUserById("admin");
                List<AppTask> tasks = await admin.refreshTodoList();
                await admin.updateTask(tasks.First(t => t.status == StatusType1.TO_DO), StatusType1.ONGOING);

                monitoringInstanceProgression progression = (await listener.Received.Task.WaitAsync(TimeSpan.FromSeconds(30))).monitoringInstanceProgression;
                Assert.Equal(1, progression.currentStep);
                // One step per objective. For example, three objectives give currentStep 1 of
                // totalSteps 3 after the first task starts.
                Assert.Equal(objectives.Length, progression.totalSteps);
                Assert.Equal(ProcessStatusType.INSTANCEEXECUTING, progression.processStatus);
                Assert.Equal(PatternType.IN_OUT, progression.lastExchange.exchange.pattern);
                await driver.processDriver.delete(processInstanceId);
            }
            finally
            {
                // Stopping in finally frees the listener's port whatever the outcome.
                listener.stop();
            }
        }
    }
}
