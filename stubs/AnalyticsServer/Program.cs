// Stand-in for the app's analytics server (a small working replacement): listens on a loopback address
// (first argument, default http://127.0.0.1:5087/api/events/), prints every event posted on one line
// (method, Authorization header, JSON body) and answers 200 with {}. Runs until killed.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace AnalyticsServer
{
	public static class Program
	{
		const string DEFAULT_PREFIX = "http://127.0.0.1:5087/api/events/";

		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : DEFAULT_PREFIX;
			if (!prefix.EndsWith("/")) prefix += "/";

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("analytics server listening on " + prefix);
			Console.Out.Flush();

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("analytics server: " + e.Message);
				}
			}
		}

		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
				body = reader.ReadToEnd();
			body = body.Replace("\r", " ").Replace("\n", " ");

			Console.WriteLine("event: " + request.HttpMethod + " " + (request.Headers["Authorization"] ?? "-") + " " + body);
			Console.Out.Flush();

			byte[] answer = Encoding.UTF8.GetBytes("{}");
			context.Response.StatusCode = 200;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
	}
}
