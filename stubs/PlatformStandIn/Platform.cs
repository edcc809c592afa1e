// Part of the platform stand-in (see Program.cs): the in-memory state of the four services and
// their routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformStandIn
{
    public class Platform
    {
        public const string COLLAB = "{http://fr.ixvitor.evremex/collaborative-model}";
        private const string SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

        private class Project
        {
            public string Id, Name, Collaboration, Domain, Mode;
            public List<JObject> Nodes = new List<JObject>();
            public List<JObject> Edges = new List<JObject>();
        }

        private class Instance
        {
            public string Id, Callback, Status = "INSTANCEEXECUTING";
            public int Step, Total;
            public JArray Exchanges = new JArray();
        }

        private class Todo
        {
            public string UserId;
            public Instance Instance;
            public JObject Node;
            public JObject TaskWithStatus;
        }

        private class Socket
        {
            public string Kind, Key;
            public WebSocket WebSocket;
            public SemaphoreSlim Sending = new SemaphoreSlim(1);
        }

        private readonly object gate = new object();
        private readonly SemaphoreSlim ordered = new SemaphoreSlim(1);
        private readonly JObject seed;
        private readonly Dictionary<string, Project> projects = new Dictionary<string, Project>();
        private Project current;
        private readonly Dictionary<string, List<JObject>> deducedProcesses = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>();
        private readonly List<Todo> todos = new List<Todo>();
        private readonly Dictionary<string, JObject> sensors = new Dictionary<string, JObject>();
        private readonly List<Socket> sockets = new List<Socket>();
        private List<Func<Task>> outbox = new List<Func<Task>>();
        private static readonly HttpClient callbackClient = new HttpClient();

        public Platform(string seedFile)
        {
            seed = JObject.Parse(File.ReadAllText(seedFile));
        }

        public static string Friendly(string name)
        {
            return string.Concat(name.Select(c => char.IsLetterOrDigit(c) ? c : '_'));
        }

        internal static string Property(JObject item, string name)
        {
            JToken found = (item["property"] as JArray)?.FirstOrDefault(p => (string)p["name"] == name);
            return found == null ? null : (string)found["value"];
        }

        private static string Envelope(params XElement[] body)
        {
            XNamespace soap = SOAP;
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", SOAP), new XElement(soap + "Body", body)).ToString(SaveOptions.DisableFormatting);
        }

        private static JObject Prop(string name, string value)
        {
            return new JObject { ["name"] = name, ["value"] = value };
        }

        /// <summary>
        /// Registers an answer: the handler runs under the state lock and returns the JSON body,
        /// or a status code; websocket messages and callbacks it queued go out after it, before
        /// the next request's handler runs, so each channel gets them in the order the state changed.
        /// </summary>
        private void Route(IEndpointRouteBuilder app, string method, string pattern, Func<HttpContext, JToken, object> handler)
        {
            app.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                object result;
                List<Func<Task>> queued;
                await ordered.WaitAsync();
                try
                {
                    lock (gate)
                    {
                        result = handler(context, text.Trim().Length > 0 ? JToken.Parse(text) : null);
                        queued = outbox;
                        outbox = new List<Func<Task>>();
                    }
                    foreach (Func<Task> send in queued)
                        await send();
                }
                finally
                {
                    ordered.Release();
                }
                if (result is int status)
                {
                    context.Response.StatusCode = status;
                    return;
                }
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(((JToken)result).ToString(Formatting.None));
            });
        }

        /// <summary>
        /// Queues an event to the sockets of one channel, in the layout the driver reads:
        /// content = {"getResult":{"jsonResult":"{\"event\":{...}}"}}.
        /// </summary>
        private void Notify(string kind, string key, string method, JObject eventContent)
        {
            string jsonResult = new JObject { ["event"] = eventContent }.ToString(Formatting.None);
            string content = new JObject { ["getResult"] = new JObject { ["jsonResult"] = jsonResult } }.ToString(Formatting.None);
            byte[] message = Encoding.UTF8.GetBytes(new JObject { ["method"] = method, ["content"] = content }.ToString(Formatting.None));
            foreach (Socket socket in sockets.Where(s => s.Kind == kind && s.Key == key).ToList())
            {
                outbox.Add(async () =>
                {
                    await socket.Sending.WaitAsync();
                    try
                    {
                        await socket.WebSocket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    catch (Exception) { }
                    finally
                    {
                        socket.Sending.Release();
                    }
                });
            }
        }

        public void Map(WebApplication app)
        {
            MapModels(app);
            MapSensors(app);
            MapProcesses(app);
            app.Map("/websocket/{kind}", async (HttpContext context, string kind) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                string key = kind == "usecase" ? context.Request.Query["collaborationName"] + "|" + context.Request.Query["knowledgeSpaceName"] : kind == "user" ? context.Request.Query["userId"] : context.Request.Query["processInstanceId"];
                Socket socket = new Socket { Kind = kind, Key = key, WebSocket = await context.WebSockets.AcceptWebSocketAsync() };
                lock (gate)
                    sockets.Add(socket);
                byte[] buffer = new byte[1024];
                try
                {
                    while (socket.WebSocket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult received = await socket.WebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (received.MessageType == WebSocketMessageType.Close)
                            await socket.WebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                }
                catch (Exception) { }
                lock (gate)
                    sockets.Remove(socket);
            });
        }

        // rioda: use cases, projects, models and deduction.
        private void MapModels(WebApplication app)
        {
            Route(app, "GET", "/generic-application/context/applicationContext", (c, body) =>
                new JObject { ["usecases"] = new JArray(seed["usecases"].Select(u => new JObject { ["name"] = u["name"], ["resourcesByType"] = u["resourcesByType"] })) });

            Route(app, "GET", "/r-ioga/projects/getProjectByNameInCollaboration", (c, body) =>
            {
                if (!projects.TryGetValue(c.Request.Query["collaborationName"] + "|" + c.Request.Query["projectName"], out Project project))
                    return 204;
                return new JObject { ["id"] = project.Id, ["property"] = new JArray(Prop("name", project.Name), Prop("mode", project.Mode)) };
            });

            Route(app, "POST", "/r-ioga/projects/loadProjectFromUsecase", (c, body) =>
            {
                string collaboration = c.Request.Query["collaborationName"];
                JToken usecase = seed["usecases"].FirstOrDefault(u => (string)u["name"] == (string)body["name"]);
                if (usecase == null)
                    return 404;
                Project project = new Project { Id = "project-" + Friendly(collaboration) + "-" + Friendly((string)usecase["name"]), Name = (string)usecase["name"], Collaboration = collaboration, Domain = (string)usecase["domain"], Mode = (string)usecase["mode"] };
                string suffix = "_c__" + Friendly(collaboration) + "_k__" + Friendly(project.Name);
                foreach (JToken resource in body["resourcesByType"].SelectMany(r => r["resources"]).Where(r => (bool?)r["selected"] == true))
                {
                    JToken model = seed["models"][(string)resource["url"]];
                    foreach (JObject node in model["node"].Select(n => n.DeepClone()))
                    {
                        ((JArray)node["property"]).Add(Prop("modelNodeId", (string)node["id"] + suffix));
                        project.Nodes.Add(node);
                    }
                    project.Edges.AddRange(model["edge"].Select(e => (JObject)e.DeepClone()));
                }
                projects[collaboration + "|" + project.Name] = project;
                return new JObject { ["projectId"] = project.Id };
            });

            Route(app, "GET", "/r-ioga/projects/findEffectiveDomainByProjectId", (c, body) =>
            {
                Project project = projects.Values.FirstOrDefault(p => p.Id == c.Request.Query["projectId"]);
                if (project == null)
                    return 404;
                current = project;
                return new JObject { ["name"] = project.Domain };
            });

            Route(app, "POST", "/r-ioga/process/deduce", (c, body) =>
            {
                if (!projects.TryGetValue((string)body["collaborationName"] + "|" + (string)body["knowledgeSpaceName"], out Project project))
                    return 404;
                JObject order = JObject.Parse(body["specificInputs"].First(p => (string)p["name"] == "objectivesOrderMap")["value"].ToString());
                JObject process = new JObject { ["id"] = "process-" + Guid.NewGuid(), ["type"] = COLLAB + "Process", ["property"] = new JArray(Prop("name", "Process of " + project.Name)) };
                List<JObject> tasks = new List<JObject>();
                foreach (JToken objective in order.Properties().OrderBy(p => int.Parse(p.Name)).SelectMany(p => p.Value))
                {
                    string name = Property((JObject)objective, "name");
                    JArray satisfies = new JArray(new JObject { ["id"] = objective["id"], ["name"] = name });
                    JObject createdBy = new JObject { ["id"] = "edge-" + Guid.NewGuid(), ["type"] = COLLAB + "Created_By", ["property"] = new JArray(Prop("satisfies", satisfies.ToString(Formatting.None))) };
                    tasks.Add(new JObject { ["id"] = "task-" + Guid.NewGuid(), ["type"] = COLLAB + "Task", ["property"] = new JArray(Prop("name", name)), ["brokenEdge"] = new JArray(new JObject { ["edge"] = createdBy }) });
                }
                deducedProcesses[(string)process["id"]] = tasks;
                return new JArray(new JObject { ["Item"] = new JObject { ["genericModel"] = new JObject { ["node"] = new JArray(new[] { process }.Concat(tasks)) } } });
            });

            Route(app, "POST", "/generic-application/core/nodes/findNodesByTypesAndOrProperties", (c, body) =>
            {
                string status = (string)body["status"];
                return new JArray((current?.Nodes ?? new List<JObject>()).Where(n =>
                    body["types"].Any(t => (string)t == (string)n["type"])
                    && body["properties"].All(p => Property(n, (string)p["name"]) == (string)p["value"])
                    && (status == "all" || (n["status"] as JArray ?? new JArray()).Any(s => (string)s == status))));
            });

            Route(app, "POST", "/generic-application/models/synchronize", (c, body) =>
            {
                if (current == null)
                    return 404;
                if ((bool?)body["publish"] == true && body["jsonModel"] != null)
                {
                    JObject model = JObject.Parse((string)body["jsonModel"]);
                    model = model["genericModel"] as JObject ?? model;
                    foreach (JObject node in model["node"] ?? new JArray())
                    {
                        int at = current.Nodes.FindIndex(n => (string)n["id"] == (string)node["id"]);
                        if (at >= 0)
                            current.Nodes[at] = node;
                        else
                        {
                            current.Nodes.Add(node);
                            Notify("usecase", current.Collaboration + "|" + current.Name, "addNodeEvent", new JObject { ["addNodeEvent"] = new JObject { ["node"] = node } });
                        }
                    }
                    foreach (JObject edge in model["edge"] ?? new JArray())
                    {
                        current.Edges.RemoveAll(e => (string)e["id"] == (string)edge["id"]);
                        current.Edges.Add(edge);
                    }
                }
                if ((bool?)body["extract"] != true)
                    return new JObject();
                return new JObject { ["syncResponse"] = new JObject { ["extractSyncModelResponse"] = new JObject { ["genericModel"] = new JObject { ["node"] = new JArray(current.Nodes), ["edge"] = new JArray(current.Edges) } } } };
            });

            Route(app, "GET", "/generic-application/models/query", (c, body) =>
            {
                JObject result = current == null ? null : Query.Run(c.Request.Query["query"], current.Nodes, current.Edges);
                return result ?? (object)400;
            });

            Route(app, "POST", "/generic-application/core/nodes/getNode", (c, body) =>
            {
                JObject node = current?.Nodes.FirstOrDefault(n => (string)n["id"] == (string)body["id"]);
                return node == null ? new JObject() : new JObject { ["node"] = node };
            });

            Route(app, "POST", "/generic-application/core/edges/getEdge", (c, body) =>
            {
                JObject edge = current?.Edges.FirstOrDefault(e => (string)e["id"] == (string)body["id"]);
                return edge == null ? new JObject() : new JObject { ["edge"] = edge };
            });

            Route(app, "DELETE", "/generic-application/core/nodes/{id}", (c, body) =>
            {
                string id = (string)c.Request.RouteValues["id"];
                JObject node = current?.Nodes.FirstOrDefault(n => (string)n["id"] == id);
                if (node == null)
                    return 404;
                current.Nodes.Remove(node);
                current.Edges.RemoveAll(e => (string)e["source"] == id || (string)e["target"] == id);
                Notify("usecase", current.Collaboration + "|" + current.Name, "removeNodeEvent", new JObject { ["removeNodeEvent"] = new JObject { ["node"] = node } });
                return node;
            });

            Route(app, "DELETE", "/generic-application/core/edges/{id}", (c, body) =>
            {
                JObject edge = current?.Edges.FirstOrDefault(e => (string)e["id"] == (string)c.Request.RouteValues["id"]);
                if (edge == null)
                    return 404;
                current.Edges.Remove(edge);
                return edge;
            });

            // riota: the share of the knowledge space's Actualities that an Objective concerns or
            // treats.
            Route(app, "POST", "/detection/detect", (c, body) =>
            {
                if (!projects.TryGetValue((string)body["currentCollaborationName"] + "|" + (string)body["currentKnowledgeSpaceName"], out Project project))
                    return 404;
                HashSet<string> objectives = project.Nodes.Where(n => (string)n["type"] == COLLAB + "Objective").Select(n => (string)n["id"]).ToHashSet();
                List<string> actualities = project.Nodes.Where(n => (string)n["type"] == COLLAB + "Actuality").Select(n => (string)n["id"]).ToList();
                HashSet<string> covered = project.Edges.Where(e => ((string)e["type"] == COLLAB + "Concerns" || (string)e["type"] == COLLAB + "Treats") && objectives.Contains((string)e["source"])).Select(e => (string)e["target"]).ToHashSet();
                float divergence = actualities.Count == 0 ? 1f : (float)actualities.Count(covered.Contains) / actualities.Count;
                return new JObject { ["detectionReports"] = new JArray(new JObject { ["Item"] = new JObject { ["divergenceIndice"] = divergence } }) };
            });
        }

        // riose: sensors and their events.
        private void MapSensors(WebApplication app)
        {
            Route(app, "GET", "/sensorManager/findSensorByProtocol/{protocol}/{collaboration}/{knowledgeSpace}", (c, body) =>
            {
                RouteValueDictionary values = c.Request.RouteValues;
                return new JObject { ["sensorModel"] = new JArray(sensors.Values.Where(s =>
                    (string)s["collaboration"] == (string)values["collaboration"] && (string)s["knowledgeSpace"] == (string)values["knowledgeSpace"]
                    && (string)s["sensorModel"]["status"] == "started" && Property((JObject)s["sensorModel"]["node"], "protocol") == (string)values["protocol"]).Select(s => s["sensorModel"])) };
            });

            Route(app, "POST", "/sensorManager/createSensor", (c, body) =>
            {
                string id = (string)body["node"]["id"];
                JObject sensorModel = new JObject
                {
                    ["node"] = body["node"],
                    ["status"] = (bool?)body["startSensor"] == true ? "started" : "stopped",
                    ["internalUrl"] = "sensors/" + id,
                    ["externalUrl"] = c.Request.Host.Value + "/r-iose/sensors/" + Uri.EscapeDataString(id) + "/event"
                };
                sensors[id] = new JObject { ["sensorModel"] = sensorModel, ["collaboration"] = Friendly(current?.Collaboration ?? ""), ["knowledgeSpace"] = Friendly(current?.Name ?? ""), ["received"] = 0 };
                return new JObject { ["sensorModel"] = sensorModel };
            });

            Route(app, "POST", "/sensorManager/stopSensor", (c, body) =>
            {
                JObject sensor = sensors.Values.FirstOrDefault(s => (string)s["sensorModel"]["internalUrl"] == (string)body["url"] && (string)s["sensorModel"]["status"] == "started");
                if (sensor == null)
                    return 404;
                sensor["sensorModel"]["status"] = "stopped";
                return new JObject { ["sensorModel"] = sensor["sensorModel"] };
            });

            Route(app, "POST", "/sensors/{id}/event", (c, body) =>
            {
                if (!sensors.TryGetValue((string)c.Request.RouteValues["id"], out JObject sensor) || (string)sensor["sensorModel"]["status"] != "started")
                    return 404;
                sensor["received"] = (int)sensor["received"] + 1;
                return new JObject { ["received"] = sensor["received"] };
            });
        }

        // rioxo: users, to-do lists and process execution.
        private void MapProcesses(WebApplication app)
        {
            Route(app, "GET", "/connector/users/getUsers", (c, body) => seed["users"]);

            Route(app, "POST", "/connector/todolist/getTasks", (c, body) =>
                new JObject { ["taskWithStatus"] = new JArray(todos.Where(t => t.UserId == (string)body["userId"]).Select(t => t.TaskWithStatus)) });

            Route(app, "POST", "/connector/todolist/updateTask", (c, body) =>
            {
                Todo todo = todos.FirstOrDefault(t => (string)t.TaskWithStatus["task"]["id"] == (string)body["task"]["id"]);
                if (todo == null)
                    return 404;
                string previous = (string)todo.TaskWithStatus["status"];
                todo.TaskWithStatus["status"] = body["status"] ?? "TO_DO";
                if (previous == "TO_DO" && todo.Instance.Status == "INSTANCEEXECUTING")
                    Advance(todo);
                return new JObject();
            });

            Route(app, "POST", "/process/deploy", (c, body) =>
            {
                string id = (string)body["id"];
                if (!deducedProcesses.ContainsKey(id))
                    return 404;
                return new JObject { ["endpointAddress"] = "http://" + c.Request.Host.Value + "/r-ioxo/process/endpoint/" + id };
            });

            Route(app, "POST", "/process/runASync", (c, body) =>
            {
                if (!deducedProcesses.TryGetValue((string)body["sampledProcess"]["id"], out List<JObject> tasks))
                    return 404;
                Instance instance = new Instance { Id = "instance-" + Guid.NewGuid(), Callback = c.Request.Query["callbackAddress"], Total = tasks.Count };
                instances[instance.Id] = instance;
                string userId = (string)seed["users"][0]["userId"];
                foreach (JObject node in tasks)
                {
                    JObject taskWithStatus = new JObject { ["task"] = new JObject { ["id"] = "todo-" + Guid.NewGuid(), ["name"] = Property(node, "name") }, ["status"] = "TO_DO" };
                    todos.Add(new Todo { UserId = userId, Instance = instance, Node = node, TaskWithStatus = taskWithStatus });
                    Notify("user", userId, "newTask", new JObject { ["newTask"] = taskWithStatus });
                }
                return new JObject { ["processInstanceId"] = instance.Id };
            });

            Route(app, "POST", "/process/supervise", (c, body) =>
                instances.ContainsKey(c.Request.Query["processInstanceId"]) ? new JObject() : (object)404);

            Route(app, "GET", "/process/exchangesByInstance", (c, body) =>
                instances.TryGetValue(c.Request.Query["processInstanceId"], out Instance instance) ? instance.Exchanges : (object)404);

            Route(app, "POST", "/process/cancel", (c, body) =>
            {
                if (!instances.TryGetValue(c.Request.Query["processInstanceId"], out Instance instance))
                    return 404;
                instance.Status = "INSTANCETERMINATED";
                List<Todo> open = todos.Where(t => t.Instance == instance && (string)t.TaskWithStatus["status"] != "COMPLETED").ToList();
                todos.RemoveAll(open.Contains);
                foreach (string userId in open.Select(t => t.UserId).Distinct())
                    Notify("user", userId, "cancelTask", new JObject { ["cancel"] = new JObject { ["processInstanceId"] = instance.Id } });
                return new JObject();
            });

            Route(app, "DELETE", "/process/{id}", (c, body) =>
            {
                if (!instances.Remove((string)c.Request.RouteValues["id"], out Instance instance))
                    return 404;
                todos.RemoveAll(t => t.Instance == instance);
                return new JObject();
            });
        }

        /// <summary>
        /// A task taken up moves its instance one step: an IN_OUT exchange holding the task, the
        /// progression on the exchanges channel and to the run's callback, and at the last step
        /// the process response on the user channel.
        /// </summary>
        private void Advance(Todo todo)
        {
            Instance instance = todo.Instance;
            instance.Step++;
            if (instance.Step >= instance.Total)
                instance.Status = "INSTANCETERMINATED";
            XNamespace collab = COLLAB.Trim('{', '}');
            XElement task = new XElement("node",
                new XElement("id", (string)todo.Node["id"]),
                new XElement("type", new XAttribute(XNamespace.Xmlns + "c", collab.NamespaceName), "c:Task"),
                new XElement("property",
                    new[] { Prop("name", Property(todo.Node, "name")), Prop("acceptanceStatus", "TO_DO"), Prop("achievedStatus", "NOT_REALIZED") }
                        .Select(p => new XElement("property", new XElement("name", (string)p["name"]), new XElement("value", (string)p["value"])))));
            JObject exchange = new JObject
            {
                ["pattern"] = "IN_OUT",
                ["in"] = Envelope(task),
                ["Item"] = Envelope()
            };
            instance.Exchanges.Add(exchange);
            JObject progression = new JObject { ["currentStep"] = instance.Step, ["totalSteps"] = instance.Total, ["processStatus"] = instance.Status, ["lastExchange"] = new JObject { ["exchange"] = exchange } };
            Notify("exchanges", instance.Id, "monitoringProcessInstanceProgressionEvent", new JObject { ["monitoringProcessInstanceProgressionEvent"] = progression });
            if (!string.IsNullOrEmpty(instance.Callback))
            {
                string notify = Envelope(
                    new XElement("Notify", new XElement("NotificationMessage", new XElement("Message", new XElement("monitoringProcessInstanceProgressionEvent",
                        new XElement("monitoringInstanceProgression",
                            new XElement("currentStep", instance.Step), new XElement("totalSteps", instance.Total), new XElement("processStatus", instance.Status),
                            new XElement("lastExchange", new XElement("exchange", new XElement("pattern", "IN_OUT"), new XElement("in", (string)exchange["in"]), new XElement("Item", (string)exchange["Item"])))))))));
                string callback = instance.Callback;
                outbox.Add(async () =>
                {
                    try
                    {
                        await callbackClient.PostAsync(callback, new StringContent(notify, Encoding.UTF8, "text/xml"));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("callback " + callback + " failed: " + ex.Message);
                    }
                });
            }
            if (instance.Status == "INSTANCETERMINATED")
                Notify("user", todo.UserId, "sendASyncResponse", new JObject { ["sendASyncResponse"] = new JObject() });
        }
    }
}
