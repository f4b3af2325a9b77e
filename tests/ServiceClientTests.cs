/*
 * Tests ServiceClient<ITasks> against two local servers from Servers. StartStandIn's service
 * answers real task calls, and StartOdd's server redirects, sends HTML or stays silent depending
 * on the first path segment. Each test builds a client on a base address, calls through Invoke or
 * AsyncInvoke with an expression of an ITasks call, then checks the FallibleResponse or the
 * exception. RequestTimeout and RedirectThreshold are static and shared by every client, so tests
 * that change them restore them in finally.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using Caltevan.API;
using Caltevan.Client;
using Caltevan.Client.Tasks;
using Scaffold.Client;
using Xunit;
using static Servers;

public class ServiceClientTests
{
	[Fact]
	public void FormEncodedCallsSendNullFiltersAndRunWithAndWithoutResult()
	{
		var tasks = new ServiceClient<ITasks>(StartStandIn(), RequestContentType.UrlEncoded);
		var values = new[] { new TaskCustomFieldValue { customFieldId = 9, value = "x" } };
		// An unknown custom field id comes back as text in Error rather than as an exception.
		Assert.Equal("No custom field with id 9.", tasks.Invoke(s => s.CreateTask(Account, User, Password, "Plan", null, values)).Error);
		// The ampersand checks form encoding, since the listing below must return the name intact.
		var id = tasks.Invoke(s => s.CreateTask(Account, User, Password, "Plan & build", null, null)).Response;
		tasks.Invoke(s => s.CreateTask(Account, User, Password, "Ship", "", null));
		// An Action expression exercises Invoke without a result. Deleting id + 1 removes the task
		// created just after, so the listing expects exactly one task.
		Expression<Action<ITasks>> delete = s => s.DeleteTask(Account, User, Password, id + 1);
		tasks.Invoke(delete);

		var listing = tasks.Invoke(s => s.ListTasks(Account, User, Password, null, null));
		Assert.Null(listing.Error);
		Assert.Equal("Plan & build", Assert.Single(listing.Response).Name);
	}

	[Fact]
	public void RequestTimeoutBoundsACall()
	{
		// The silent path makes the server hold the request unanswered, so only the timeout can
		// end the call.
		var tasks = new ServiceClient<ITasks>(StartOdd() + "/silent");
		ServiceClient.RequestTimeout = TimeSpan.FromSeconds(1);
		try
		{
			var ex = Assert.Throws<WebException>(() => tasks.Invoke(s => s.ListTasks(Account, User, Password, null, null)));
			Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
		}
		finally
		{
			// Null puts the client back on its default timeout for later tests.
			ServiceClient.RequestTimeout = null;
		}
	}

	[Fact]
	public void AsyncInvokeCallsBackOnItsOwnThread()
	{
		var tasks = new ServiceClient<ITasks>(StartStandIn());
		var done = new ManualResetEvent(false);
		FallibleResponse<Task[]> result = null;
		var thread = Thread.CurrentThread.ManagedThreadId;
		var callbackThread = thread;
		tasks.AsyncInvoke(s => s.ListTasks(Account, User, Password, null, null), r => { result = r; callbackThread = Thread.CurrentThread.ManagedThreadId; done.Set(); });
		Assert.True(done.WaitOne(10000));
		Assert.Null(result.Error);
		Assert.Empty(result.Response);
		Assert.NotEqual(thread, callbackThread);

		Exception failure = null;
		done.Reset();
		// The third argument is the failure callback, and the HTML reply is routed there instead
		// of to the result callback.
		new ServiceClient<ITasks>(StartOdd() + "/text").AsyncInvoke(s => s.ListTasks(Account, User, Password, null, null),
			r => done.Set(), ex => { failure = ex; done.Set(); });
		Assert.True(done.WaitOne(10000));
		Assert.StartsWith("Could not parse JSON", failure.Message);
	}

	[Fact]
	public void RedirectsAreFollowedToTheEndButNotRoundALoopOrPastTheThreshold()
	{
		var root = StartOdd();
		Func<string, FallibleResponse<Task[]>> list = path => new ServiceClient<ITasks>(root + path).Invoke(s => s.ListTasks(Account, User, Password, null, null));

		ServiceClient.RequestTimeout = TimeSpan.FromSeconds(10);
		try
		{
			// Four redirects run down to /hops/0, which replies with an empty listing.
			Assert.Empty(list("/hops/4").Response);
			// /loop/a goes to /loop/b and back, revisiting an address.
			Assert.Equal("Redirect loop detected.", Assert.Throws<Exception>(() => list("/loop/a")).Message);
			// Thirty redirects exceed the default threshold of 25, the value restored below.
			Assert.Equal("Redirect threshold exceeded.", Assert.Throws<Exception>(() => list("/hops/30")).Message);
			ServiceClient.RedirectThreshold = 3;
			// With a threshold of 3, four redirects fail while three succeed, so the threshold is
			// the number of redirects allowed.
			Assert.Equal("Redirect threshold exceeded.", Assert.Throws<Exception>(() => list("/hops/4")).Message);
			Assert.Empty(list("/hops/3").Response);
		}
		finally
		{
			ServiceClient.RequestTimeout = null;
			ServiceClient.RedirectThreshold = 25;
		}
	}

	[Fact]
	public void AReplyThatIsNotJsonThrowsWithTheReply()
	{
		var tasks = new ServiceClient<ITasks>(StartOdd() + "/text");
		// The exception message carries the raw reply.
		var ex = Assert.Throws<Exception>(() => tasks.Invoke(s => s.ListTasks(Account, User, Password, null, null)));
		Assert.StartsWith("Could not parse JSON", ex.Message);
		Assert.Contains("<html>Service down</html>", ex.Message);
	}
}
