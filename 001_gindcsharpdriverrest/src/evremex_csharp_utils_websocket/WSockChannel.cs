/*
 * Connects a websocket client and dispatches its JSON messages to handlers by method name. The
 * constructor rewrites the address scheme, waits for the connection, copies the function list and
 * starts receive on a background task. While the socket is open, receive reassembles each message,
 * unmarshals it and runs every function whose MethodNamePath equals the message's method, in list
 * order and one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using evremex_csharp_model;

namespace evremex_csharp_utils_websocket
{
    /// <summary>
    /// A websocket opened on the ws:// form of an http address; each text message it receives is
    /// handed to the functions whose MethodNamePath is the message's method.
    /// </summary>
    public class WSockChannel
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly List<WSockFunction> functions;

        public WSockChannel(string address, IEnumerable<WSockFunction> functions)
        {
            // Copied once, so later changes to the caller's list have no effect on this channel.
            this.functions = functions.ToList();
            socket.ConnectAsync(new Uri(Regex.Replace(address, "^http", "ws")), CancellationToken.None).Wait();
            Task.Run(receive);
        }

        private async Task receive()
        {
            byte[] buffer = new byte[8192];
            while (socket.State == WebSocketState.Open)
            {
                MemoryStream text = new MemoryStream();
                WebSocketReceiveResult result;
                try
                {
                    // A message may arrive in several frames; a 20000-byte message takes reads of
                    // 8192, 8192 and 3616 bytes.
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                }
                catch (WebSocketException)
                {
                    return;
                }
                // Binary and close frames are skipped; after a close frame the state leaves Open
                // and the loop ends.
                if (result.MessageType != WebSocketMessageType.Text)
                    continue;
                fr_ixvitor_evremex_websocket.message message = JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.message>(Encoding.UTF8.GetString(text.ToArray()));
                foreach (WSockFunction function in functions.Where(f => f.MethodNamePath == message.method))
                {
                    try
                    {
                        function.Run(message);
                    }
                    catch (Exception ex)
                    {
                        // A handler's failure is printed and stops neither the other handlers nor
                        // the loop.
                        Console.WriteLine(ex);
                    }
                }
            }
        }

        public bool isOpen()
        {
            return socket.State == WebSocketState.Open;
        }

        public void close()
        {
            socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
        }
    }
}
