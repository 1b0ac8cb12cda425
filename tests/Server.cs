// A small HTTP server on loopback for the tests: it answers the files it was given (404 for the rest) and keeps
// every request. The app's analytics address is pointed at it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using belvevik;

namespace Tests
{
	public sealed class Server : System.IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly List<string> m_requests = new List<string>();
		public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
		/// Answers wait until the gate is open.
		public readonly System.Threading.ManualResetEventSlim Gate = new System.Threading.ManualResetEventSlim(true);
		public readonly string Url;

		public Server()
		{
			// Port 0 lets the system pick a free loopback port. The probe is stopped so that
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			// The app posts its analytics here, and Events reads them back.
			Constants.ANALYTICS_POST_EVENT_URL = Url + "events/";
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				// Dispose stops the listener, which makes the pending GetContextAsync throw
				// HttpListenerException and ends the loop.
				try { context = await m_listener.GetContextAsync(); } catch (HttpListenerException) { return; }
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				string path = context.Request.Url.AbsolutePath;
				// The request is recorded before the gate, so a test can see it while the answer
				// is still held back.
				lock (m_requests) m_requests.Add(context.Request.HttpMethod + " " + path + " " + body);
				Gate.Wait();
				byte[] answer = Encoding.UTF8.GetBytes(Files.TryGetValue(path, out string file) ? file : "");
				// When the lookup fails, file is null. /events/ still gets 200 with an empty body,
				// and every other unknown path gets 404.
				context.Response.StatusCode = file != null || path == "/events/" ? 200 : 404;
				if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(answer);
				context.Response.Close();
			}
		}

		public List<string> Requests { get { lock (m_requests) return m_requests.ToList(); } }

		/// The names of the analytics events posted so far.
		public List<string> Events
		{
			// The event name is the text between "Name":" and the next quote in the body. For
			// example, {"Name":"TargetReco"} gives TargetReco.
			get { return Requests.Where(r => r.StartsWith("POST /events/")).Select(r => r.Split("\"Name\":\"")[1].Split('"')[0]).ToList(); }
		}

		public void Dispose() { m_listener.Stop(); }
	}
}
