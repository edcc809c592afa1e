/*
 * Runs an HTTP endpoint that receives SOAP notifications and decodes the first notification
 * message as a process progression event. It hands that event to the subclass callback and replies
 * with an empty SOAP envelope. start registers the prefix and launches a thread that runs run, and
 * stop clears isStarted and stops the listener, which ends the loop. Requests are handled one at a
 * time on that thread, so a slow callback delays later requests.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace evremex_csharp_driver_rest_listeners{
	public abstract class MonitoringExchangeListener
	{
		private string serviceName;
		private int port = -1;
		private HttpListener listener = new HttpListener();
        public string callbackAddress { get; set; }
        /// <summary>
        /// Set only after listener.Start succeeds, so isReady stays false when start throws.
        /// </summary>
        private bool isStarted;

        public MonitoringExchangeListener(int port, string serviceName)
        {
            if (!HttpListener.IsSupported)
            {
                throw new Exception("Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
            }
            this.port = port;
            this.serviceName = serviceName;
            // This is the address to hand to the remote side; it uses the local IP, while start
            // listens on every host name through the "*" prefix.
            this.callbackAddress = "http://" + IPUtil.GetLocalIPAddress() + ":" + port + "/" + this.serviceName + "/";
        }

        public bool isReady()
        {
            return this.isStarted;
        }

        public void start()
        {
            // A second start while listening throws instead of adding prefixes to a running
            // listener.
            if (listener.IsListening)
            {
                throw new InvalidOperationException("Server is currently running.");
            }
			String uri = "http://*:" + port + "/" + serviceName + "/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(uri);
            try { 
                listener.Start();
            }
            catch (HttpListenerException e) {
                // Per its message, this branch covers the case where the process lacks the right
                // to register the prefix, and it points to running elevated or adding a URL
                // reservation.
                if (e.ErrorCode == 5) {
                    throw new Exception("Impossible to create listener with address: '" + uri + "'\nTry to run application in administrative mode or set this command in shell (Change ${userName} by your windows account name): netsh http add urlacl url=" + uri+" user=${userName} \n", e);
                
                }
                throw e;
            }
            this.isStarted = true;
		    Console.WriteLine("Listening...");
			// new Thread creates a foreground thread by default, so the process keeps running
			// until stop ends the loop.
			Thread thread = new Thread(new ThreadStart(run));
			thread.Start();
		}

		public void run()
		{
			
			// stop clears isStarted, and listener.Stop makes the blocked GetContext throw
			// HttpListenerException, which the catch below ignores once isStarted is false.
			while (this.isStarted)
			{
                try { 
			        // Note: The GetContext method blocks while waiting for a request.
			        HttpListenerContext context = listener.GetContext();

                    string requestBodyContent = "";
                    using (Stream receiveStream = context.Request.InputStream)
                    {
                        using (var readStream = new StreamReader(receiveStream, Encoding.UTF8))
                        {
                            requestBodyContent = readStream.ReadToEnd();
                        }
                    }

                    monitoringProcessInstanceProgressionEvent mpipe;
                    try
                    {
                        // Only the first notification message is decoded.
                        mpipe = XMLMarshaller.unmarshall<monitoringProcessInstanceProgressionEvent>(XMLMarshaller.unmarshall<Notify>(SOAPSender.ParseSoapMsgAndGetBody(requestBodyContent).OuterXml).NotificationMessage[0].Message.OuterXml);
                    }
                    catch (Exception)
                    {
                        // A body that holds no notification message is refused, and the loop goes
                        // on.
                        context.Response.StatusCode = 400;
                        // Closing the response sends the 400 and releases the request before the
                        // next iteration.
                        context.Response.Close();
                        continue;
                    }

                    // The callback runs before the reply is written, so the sender waits until the
                    // subclass returns.
                    this.onReceiveMonitoringProcessInstanceProgressionEvent(mpipe);



			        // An empty SOAP envelope is the acknowledgement; ContentLength64 must equal
			        // the byte count of the UTF-8 body.
			        HttpListenerResponse resp = context.Response;
			        string responseString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header /><soapenv:Body /></soapenv:Envelope >";

			        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
			        resp.ContentLength64 = buffer.Length;
			        resp.ContentType = "text/xml;charset=utf-8";
			        Stream output = resp.OutputStream;
			        output.Write(buffer, 0, buffer.Length);
			        output.Close();
                }catch(HttpListenerException e)
                {
                    // Errors while stopping are expected and swallowed, while errors during normal
                    // running are rethrown on the listener thread.
                    if (this.isStarted)
                    { 
                        throw e;
                    }
                }
			}
		}

		public void stop()
		{
			this.isStarted = false;
			listener.Stop();
		}

        public abstract void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe);

    }
}
