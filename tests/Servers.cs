using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Servers on free ports of 127.0.0.1: the stand-in service, and a small server that redirects,
/// replies with text that is not JSON, or never replies.
/// </summary>
static class Servers
{
	public const string Account = "acme", User = "admin", Password = "secret";

	static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public static string StartStandIn()
	{
		var port = FreePort();
		StandIn.Program.Start(port, new StandIn.Service(Account, User, Password));
		return "http://127.0.0.1:" + port;
	}

	/// <summary>
	/// /hops/N/… redirects to /hops/N-1/… and at 0 replies with an empty task listing; /loop/a and
	/// /loop/b redirect to each other; /text/… replies with HTML; /silent/… gets no reply.
	/// </summary>
	public static string StartOdd()
	{
		var root = "http://127.0.0.1:" + FreePort();
		var listener = new HttpListener();
		listener.Prefixes.Add(root + "/");
		listener.Start();
		var unanswered = new List<HttpListenerContext>();
		new Thread(() =>
		{
			while (true)
			{
				var context = listener.GetContext();
				var parts = context.Request.Url.AbsolutePath.Split('/');
				var reply = "{\"Error\":null,\"Response\":[]}";
				if (parts[1] == "silent") { unanswered.Add(context); continue; }
				if (parts[1] == "text") reply = "<html>Service down</html>";
				else if (parts[1] == "loop") reply = root + "/loop/" + (parts[2] == "a" ? "b" : "a") + "/x";
				else if (parts[2] != "0") reply = root + "/hops/" + (int.Parse(parts[2]) - 1) + "/x";
				if (reply.StartsWith("http"))
				{
					context.Response.StatusCode = 302;
					context.Response.AddHeader("Location", reply);
					reply = "";
				}
				var bytes = Encoding.UTF8.GetBytes(reply);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return root;
	}
}
