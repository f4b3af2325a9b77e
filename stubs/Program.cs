// Stand-in for the time-tracking web service, which can't be had here: serves the seven contracts of
// Service.cs over HTTP on 127.0.0.1, as ServiceClient calls them. Start: mono StandInService.exe PORT ACCOUNT USER PASSWORD
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Caltevan.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
	public static class Program
	{
		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		public static void Main(string[] args)
		{
			Start(int.Parse(args[0]), new Service(args[1], args[2], args[3])).Join();
		}

		/// <summary>
		/// Listens on http://127.0.0.1:port/ and answers one request at a time on a background thread.
		/// </summary>
		public static Thread Start(int port, Service service)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
			var thread = new Thread(() => { while (true) Reply(service, listener.GetContext()); }) { IsBackground = true };
			thread.Start();
			return thread;
		}

		static void Reply(Service service, HttpListenerContext context)
		{
			var name = context.Request.Url.Segments.Last();
			var method = typeof(Service).GetInterfaces().SelectMany(i => i.GetMethods()).FirstOrDefault(m => m.Name == name);
			string body;
			using (var reader = new StreamReader(context.Request.InputStream))
				body = reader.ReadToEnd();
			try
			{
				if (method == null)
				{
					context.Response.StatusCode = 404;
					Write(context, "No method " + name);
					return;
				}
				var parameters = method.GetParameters();
				object[] args;
				if (context.Request.ContentType.StartsWith("application/x-www-form-urlencoded"))
				{
					var form = HttpUtility.ParseQueryString(body);
					args = parameters.Select(p => p.ParameterType == typeof(string) ? form[p.Name]
						: JsonConvert.DeserializeObject(form[p.Name], p.ParameterType, Settings)).ToArray();
				}
				else
				{
					var json = JsonConvert.DeserializeObject<JObject>(body, Settings);
					args = parameters.Select(p => json[p.Name].ToObject(p.ParameterType)).ToArray();
				}
				var error = service.SignIn((string)args[0], (string)args[1], (string)args[2], name);
				var reply = error != null ? new FallibleResponse { Error = error } : method.Invoke(service, args);
				Write(context, JsonConvert.SerializeObject(reply));
			}
			catch (Exception ex)
			{
				context.Response.StatusCode = 500;
				Write(context, ex.ToString());
			}
		}

		static void Write(HttpListenerContext context, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
