/*
 * Stand-in for the licence server, which can't be had here. It answers every request (a licence
 * request, a check, anything) with a refusal, so no licence is ever granted. The program finds it
 * through the LicenseServerUrl setting, which points at this machine (http://127.0.0.1:8765/).
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LicenseServer
{
    public sealed class LicenseServerStandIn : IDisposable
    {
        public const string Refusal = "The licence server refuses this request: no licence can be granted.";

        private readonly HttpListener listener = new HttpListener();

        /// <summary>Starts answering at the address, e.g. http://127.0.0.1:8765/.</summary>
        public LicenseServerStandIn(string address)
        {
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(Refusal);
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
