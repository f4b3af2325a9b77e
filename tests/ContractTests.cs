/*
 * Drives the contracts through ServiceClient proxies, each fact working against the url that
 * StartStandIn gives its own instance. Facts build their data with the small create helpers, keep
 * the ids those return and pass them to later calls, so the order of calls inside a fact is part
 * of what is checked. Every reply goes through Ok, which fails the fact on any Error and otherwise
 * hands back Response. The asserts take user id 1 to be the user signed in with Account, User and
 * Password, listed under the name admin.
 */
using System;
using System.Linq;
using Caltevan.API;
using Caltevan.Client;
using Caltevan.Client.Assignments;
using Caltevan.Client.ClientReports;
using Caltevan.Client.Tasks;
using Scaffold.Client;
using Xunit;
using static Servers;

/// <summary>
/// Each job of the seven contracts, through ServiceClient against a fresh stand-in service.
/// </summary>
public class ContractTests
{
	/// <summary>
	/// xUnit builds a new instance of the class for each fact, so this initializer runs once per
	/// fact.
	/// </summary>
	readonly string url = StartStandIn();

	ServiceClient<T> Client<T>() => new ServiceClient<T>(url);

	/// <summary>
	/// Asserting Error is null before reading Response stops a fact at the first failed call, with
	/// the service's message in the failure, instead of handing a default 0 or null to later steps.
	/// </summary>
	static T Ok<T>(FallibleResponse<T> reply)
	{
		Assert.Null(reply.Error);
		return reply.Response;
	}

	static void Ok(FallibleResponse reply) => Assert.Null(reply.Error);

	/// <summary>
	/// A field of 0 means no custom value: values stays null, so CreateTask gets null rather than
	/// an empty array.
	/// </summary>
	long Task(string name, long field = 0, string value = null)
	{
		var values = field == 0 ? null : new[] { new TaskCustomFieldValue { customFieldId = field, value = value } };
		return Ok(Client<ITasks>().Invoke(s => s.CreateTask(Account, User, Password, name, null, values)));
	}

	long Field(string name) => Ok(Client<ICustomFields>().Invoke(s => s.CreateCustomField(Account, User, Password, name, null, null, null, false)));

	/// <summary>
	/// Login is the lower-cased name and the password "pw", so AccountUser("Bob") can sign in as
	/// bob/pw, as the reporting fact does; the user is enabled, with no roles and no supervisors.
	/// </summary>
	long AccountUser(string name) => Ok(Client<IUsers>().Invoke(s => s.CreateAccountUser(Account, User, Password, name, name.ToLower(), "pw", null, true, false, false, false, null, null)));

	/// <summary>
	/// The organization is the name plus " Co", so Carl gives "Carl Co"; passing false for enabled
	/// makes a user who cannot sign in.
	/// </summary>
	long ClientUser(string name, bool enabled = true) => Ok(Client<IUsers>().Invoke(s => s.CreateClientUser(Account, User, Password, name, name.ToLower(), "pw", null, enabled, name + " Co", null)));

	long Segment(long userId, long taskId, string start, string end)
		=> Ok(Client<ITimeSegments>().Invoke(s => s.CreateTimeSegment(Account, User, Password, userId, taskId, start, end, null)));

	/// <summary>
	/// Creates two fields, fills in the second, deletes the first, and checks that only the second
	/// is left with every updated property.
	/// </summary>
	[Fact]
	public void CustomFieldsAreCreatedListedUpdatedAndDeleted()
	{
		var fields = Client<ICustomFields>();
		var client = Field("Client");
		var code = Field("Code");
		Assert.Equal(new[] { "Client", "Code" }, Ok(fields.Invoke(s => s.ListCustomFields(Account, User, Password))).Select(f => f.Name));
		Ok(fields.Invoke(s => s.UpdateCustomField(Account, User, Password, code, "Project code", "notes", "^P", "P{0}", true)));
		Ok(fields.Invoke(s => s.DeleteCustomField(Account, User, Password, client)));
		var field = Assert.Single(Ok(fields.Invoke(s => s.ListCustomFields(Account, User, Password))));
		Assert.Equal((code, "Project code", "notes", "^P", "P{0}", true), (field.Id, field.Name, field.Notes, field.MatchPattern, field.FormatPattern, field.RemoveMatchFromName));
		// Deleting an id that is already gone fails with a message naming the id.
		Assert.Equal("No custom field with id " + client + ".", fields.Invoke(s => s.DeleteCustomField(Account, User, Password, client)).Error);
	}

	[Fact]
	public void TasksAreFilteredByNameAndCustomValues()
	{
		var tasks = Client<ITasks>();
		var client = Field("Client");
		var report = Task("Write report", client, "Acme Ltd");
		var bug = Task("Fix bug", client, "Beta");
		var review = Task("Review Report");
		// "REPORT" matches "Write report" and "Review Report" without regard to case, and not "Fix
		// bug"; the ids come back in creation order.
		Assert.Equal(new[] { report, review }, Ok(tasks.Invoke(s => s.ListTasks(Account, User, Password, "REPORT", null))).Select(t => t.Id));
		var acme = new[] { new Caltevan.Client.Tasks.CustomFieldFilter { customFieldId = client, filter = "acme" } };
		// An empty name filter keeps every name, so only the case-blind "acme" filter narrows the
		// list, to the task whose Client value is "Acme Ltd".
		var listed = Assert.Single(Ok(tasks.Invoke(s => s.ListTasks(Account, User, Password, "", acme))));
		// CreateTask sent only the field id and value; the listed value also carries the field's
		// name, Client.
		Assert.Equal(("Write report", client, "Client", "Acme Ltd"), (listed.Name, listed.CustomValues[0].CustomFieldId, listed.CustomValues[0].CustomFieldName, listed.CustomValues[0].Value));

		var values = new[] { new TaskCustomFieldValue { customFieldId = client, value = "ACME" } };
		Ok(tasks.Invoke(s => s.UpdateTask(Account, User, Password, bug, "Fix Acme bug", "urgent", values)));
		Ok(tasks.Invoke(s => s.DeleteTask(Account, User, Password, report)));
		// With "Write report" deleted and the bug task's value now "ACME", the same filter with a
		// null name filter keeps only the bug task.
		listed = Assert.Single(Ok(tasks.Invoke(s => s.ListTasks(Account, User, Password, null, acme))));
		Assert.Equal(("Fix Acme bug", "urgent"), (listed.Name, listed.Notes));
	}

	[Fact]
	public void AssignmentsCarryTheirTimeAndAreListedByQueryType()
	{
		var assignments = Client<IAssignments>();
		var bob = AccountUser("Bob");
		var write = Task("Write");
		var test = Task("Test");
		var taskIds = new[] { write, test };
		var userIds = new[] { 1L, bob };
		// Two tasks times two users, user 1 and Bob, give four assignments, each due in 2001 and
		// estimated at 3600 seconds.
		Ok(assignments.Invoke(s => s.CreateAssignments(Account, User, Password, taskIds, userIds, "2001-01-01T00:00:00Z", 3600)));
		// One unknown task id fails the whole call; the count of two at the end shows none of its
		// assignments were added.
		Assert.Equal("No task with id 99.", assignments.Invoke(s => s.CreateAssignments(Account, User, Password, new[] { 99L }, userIds, null, null)).Error);
		// Bob logs 09:00 to 11:00 on Write, 7200 seconds, the only time on any assignment.
		Segment(bob, write, "2026-01-05T09:00:00Z", "2026-01-05T11:00:00Z");

		Func<AssignmentQueryType, string, long[], Assignment[]> list = (type, name, users) => Ok(assignments.Invoke(s => s.ListAssignments(Account, User, Password, type, name, null, users)));
		var all = list(AssignmentQueryType.All, null, null);
		Assert.Equal(4, all.Length);
		// None is complete and the 2001 due date has passed, so all four are past due.
		Assert.Equal(4, list(AssignmentQueryType.PastDue, null, null).Length);
		// Only Write for Bob has time over its estimate, 7200 > 3600; the other three have 0.
		var over = Assert.Single(list(AssignmentQueryType.OverCost, null, null));
		Assert.Equal(("Write", "Bob", 7200L, 3600L), (over.TaskName, over.UserName, over.Time, over.Estimate.Value));
		// Incomplete, a task name containing "tes" and Bob only leave Test for Bob.
		Assert.Equal(new[] { test }, list(AssignmentQueryType.Incomplete, "tes", new[] { bob }).Select(a => a.TaskId));
		Assert.Empty(list(AssignmentQueryType.Complete, null, null));
		Assert.Empty(list(AssignmentQueryType.Unscheduled, null, null));

		var mine = all.Where(a => a.UserId == 1).Select(a => a.Id).ToArray();
		// Null due and estimate clear both on user 1's two assignments, which then list as
		// unscheduled with no estimate.
		Ok(assignments.Invoke(s => s.UpdateAssignments(Account, User, Password, mine, null, null)));
		Assert.Equal(mine, list(AssignmentQueryType.Unscheduled, null, null).Where(a => a.Estimate == null).Select(a => a.Id));
		Ok(assignments.Invoke(s => s.DeleteAssignments(Account, User, Password, mine)));
		Assert.Equal(2, list(AssignmentQueryType.All, null, null).Length);
	}

	[Fact]
	public void TimeSegmentsAreListedInOrderOfStartWithinTheirFilters()
	{
		var segments = Client<ITimeSegments>();
		var bob = AccountUser("Bob");
		var design = Task("Design");
		var build = Task("Build");
		// Segments are created out of start order: late 14:00 to 15:30 for user 1 on Build, early
		// 08:00 to 09:00 for Bob on Design, mid 10:00 to 10:30 for user 1 on Design.
		var late = Segment(1, build, "2026-01-05T14:00:00Z", "2026-01-05T15:30:00Z");
		var early = Segment(bob, design, "2026-01-05T08:00:00Z", "2026-01-05T09:00:00Z");
		var mid = Segment(1, design, "2026-01-05T10:00:00Z", "2026-01-05T10:30:00Z");
		// An unparseable start such as "today" is refused; the count of three at 663 shows nothing
		// was added.
		Assert.StartsWith("Unreadable", segments.Invoke(s => s.CreateTimeSegment(Account, User, Password, 1, build, "today", "2026-01-05T15:30:00Z", null)).Error);

		Func<long?, string, string, string, long[], Caltevan.Client.TimeSegments.TimeSegment[]> list = (limit, name, from, to, users)
			=> Ok(segments.Invoke(s => s.ListTimeSegments(Account, User, Password, limit, name, null, from, to, users)));
		// A limit of 2 takes the first two by start, early and mid, not the first two created.
		Assert.Equal(new[] { early, mid }, list(2, null, null, null, null).Select(s => s.Id));
		// The window picks by start: early at 08:00 is before it, and late, starting exactly at
		// 14:00, is left out, so the end bound is exclusive; mid lasts 1800 seconds.
		var listed = Assert.Single(list(null, "", "2026-01-05T09:00:00Z", "2026-01-05T14:00:00Z", null));
		Assert.Equal((mid, 1800L, "Design", "admin"), (listed.Id, listed.Duration, listed.TaskName, listed.UserName));
		// User 1's segments in start order: mid at 10:00, then late at 14:00.
		Assert.Equal(new[] { mid, late }, list(null, null, null, null, new[] { 1L }).Select(s => s.Id));
		Assert.Equal(3, Ok(segments.Invoke(s => s.ListUninvoicedTimeSegments(Account, User, Password, null, null, null, null, null, null))).Length);

		Ok(segments.Invoke(s => s.UpdateTimeSegment(Account, User, Password, late, design, "2026-01-05T07:00:00Z", "2026-01-05T07:15:00Z", "moved")));
		Ok(segments.Invoke(s => s.DeleteTimeSegment(Account, User, Password, early)));
		// After the move and deleting early, late starts first, at 07:00; 15 minutes give 900
		// seconds and the task name follows the new task.
		listed = list(null, null, null, null, null)[0];
		Assert.Equal((late, 900L, "Design", "moved"), (listed.Id, listed.Duration, listed.TaskName, listed.Notes));
		Assert.Equal(2, list(null, null, null, null, null).Length);
	}

	[Fact]
	public void UsersAreListedAndUpdatedAndAnEnabledOneCanSignIn()
	{
		var users = Client<IUsers>();
		var supervisors = new[] { 1L };
		// Ann is enabled, not admin, fiscal and manager, supervised by user 1.
		var ann = Ok(users.Invoke(s => s.CreateAccountUser(Account, User, Password, "Ann", "ann", "pw1", "ann@example.org", true, false, true, true, supervisors, null)));
		var carl = ClientUser("Carl");
		var dora = ClientUser("Dora", false);
		var listed = Ok(users.Invoke(s => s.ListAccountUsers(Account, User, Password)));
		Assert.Equal(new[] { "admin", "Ann" }, listed.Select(u => u.Name));
		Assert.Equal((ann, "ann", true, true, 1L), (listed[1].Id, listed[1].Login, listed[1].Fiscal, listed[1].Manager, listed[1].SupervisorIds.Single()));
		Assert.Equal(new[] { "Carl Co", "Dora Co" }, Ok(users.Invoke(s => s.ListClientUsers(Account, User, Password))).Select(u => u.ClientOrganization));

		Assert.Null(users.Invoke(s => s.ListClientUsers(Account, "ann", "pw1")).Error);
		// Dora is disabled, so her correct password is refused.
		Assert.NotNull(users.Invoke(s => s.ListClientUsers(Account, "dora", "pw")).Error);
		Ok(users.Invoke(s => s.UpdateClientUser(Account, User, Password, dora, "Dora D", "dora", "new", null, true, "D Co", "1 Road")));
		// Dora, now enabled, signs in with "new"; index 1 is Dora because Carl was created first.
		Assert.Equal("1 Road", Ok(users.Invoke(s => s.ListClientUsers(Account, "dora", "new")))[1].ClientInvoiceAddress);
		Ok(users.Invoke(s => s.UpdateAccountUser(Account, User, Password, ann, "Ann", "ann", "pw1", null, false, false, false, false, null, null)));
		// Disabling Ann makes her sign-in fail.
		Assert.NotNull(users.Invoke(s => s.ListClientUsers(Account, "ann", "pw1")).Error);
		// Carl is a client user, so updating an account user with his id fails.
		Assert.Equal("No account user with id " + carl + ".", users.Invoke(s => s.UpdateAccountUser(Account, User, Password, carl, "C", "c", "p", null, true, false, false, false, null, null)).Error);
	}

	[Fact]
	public void ClientReportsKeepTheirTypeAndNameTheirClients()
	{
		var reports = Client<IClientReports>();
		var clientUserIds = new[] { ClientUser("Carl"), ClientUser("Dora") };
		var filters = new[] { new Caltevan.Client.ClientReports.CustomFieldFilter { customFieldId = 1, filter = "Acme" } };
		var grid = Ok(reports.Invoke(s => s.CreateClientReport(Account, User, Password, ClientReportType.Grid, new[] { 1L, 2L }, "report", filters, "2026-01-01T00:00:00Z", null, null, clientUserIds, "Monthly", "By task", true)));
		var dora = clientUserIds.Skip(1).ToArray();
		var log = Ok(reports.Invoke(s => s.CreateClientReport(Account, User, Password, ClientReportType.TimeLog, null, null, null, null, null, null, dora, "Log", null, false)));
		var got = Ok(reports.Invoke(s => s.GetClientReport(Account, User, Password, grid)));
		// Getting the grid report gives back the settings it was created with.
		Assert.Equal((grid, ClientReportType.Grid, "report", "Acme", "2026-01-01T00:00:00Z", 2L, true), (got.Id, got.ReportType, got.TaskNameFilter, got.CustomFieldFilters[0].filter, got.DateFrom, got.Delineations[1], got.DisplayNotes));
		Assert.Equal(new[] { "Monthly for Carl, Dora", "Log for Dora" }, Ok(reports.Invoke(s => s.ListClientReports(Account, User, Password))).Select(r => r.Name + " for " + r.For));

		// Update takes no report type: it replaces the other settings, here with nulls, Dora alone
		// and the name Weekly, and the type stays Grid.
		Ok(reports.Invoke(s => s.UpdateClientReport(Account, User, Password, grid, null, null, null, null, null, null, dora, "Weekly", null, false)));
		Ok(reports.Invoke(s => s.DeleteClientReport(Account, User, Password, log)));
		var listed = Assert.Single(Ok(reports.Invoke(s => s.ListClientReports(Account, User, Password))));
		Assert.Equal((grid, "Weekly", ClientReportType.Grid, "Dora"), (listed.Id, listed.Name, listed.ClientReportType, listed.For));
		var missing = reports.Invoke(s => s.GetClientReport(Account, User, Password, log));
		// A deleted report gives an error naming its id and a null Response.
		Assert.Equal(("No client report with id " + log + ".", null), (missing.Error, missing.Response));
	}

	[Fact]
	public void ReportsSumTheKeptTimeByTaskUserAndCustomField()
	{
		var reporting = Client<IReporting>();
		var client = Field("Client");
		var bob = AccountUser("Bob");
		var write = Task("Write", client, "Acme");
		var test = Task("Test", client, "Beta");
		// User 1 logs 2 hours on Write (Acme) on the 5th and 1 hour on Test (Beta) on the 20th;
		// Bob logs 1 hour on Write and half an hour on Test on the 6th.
		Segment(1, write, "2026-01-05T09:00:00Z", "2026-01-05T11:00:00Z");
		Segment(bob, write, "2026-01-06T09:00:00Z", "2026-01-06T10:00:00Z");
		Segment(bob, test, "2026-01-06T13:00:00Z", "2026-01-06T13:30:00Z");
		Segment(1, test, "2026-01-20T09:00:00Z", "2026-01-20T10:00:00Z");

		// Breaking down by the custom field Client up to the 10th leaves out the 20th: Acme is
		// 7200 + 3600 = 10800 seconds, Beta 1800.
		var slices = Ok(reporting.Invoke(s => s.Breakdown(Account, User, Password, "Client", null, null, null, "2026-01-10T00:00:00Z", null)));
		Assert.Equal(new[] { "Acme 10800", "Beta 1800" }, slices.Select(p => p.Name + " " + p.Seconds));

		var grid = Ok(reporting.Invoke(s => s.Grid(Account, User, Password, "Task", "User", null, null, null, null, null)));
		Assert.Equal(new[] { "admin", "Bob" }, grid.Headers);
		// Rows are tasks, columns users: Write 2 + 1 = 3 hours, Test 1 + 0.5 = 1.5; the footer
		// sums the columns, 3 and 1.5, for 4.5.
		Assert.Equal(new[] { "Write 2,1 3", "Test 1,0.5 1.5", "Total 3,1.5 4.5" }, grid.Rows.Concat(new[] { grid.Footer }).Select(r => r.Name + " " + string.Join(",", r.Hours) + " " + r.Total));

		var bobOnly = new[] { bob };
		var log = Ok(reporting.Invoke(s => s.TimeLog(Account, User, Password, null, null, null, null, bobOnly)));
		// Bob's segments in start order with their task's Client value: Write 3600 seconds at
		// 09:00, Test 1800 at 13:00.
		Assert.Equal(new[] { "Write Acme 3600", "Test Beta 1800" }, log.Select(t => t.TaskName + " " + t.TaskCustomValues[0].Value + " " + t.Duration));

		var sheet = Ok(reporting.Invoke(s => s.Timesheet(Account, User, Password, "2026-01-05T00:00:00Z", "Task", null, null, null)));
		// Seven days from the 5th leave out the 20th: Write has 2 hours on day 0 and 1 on day 1,
		// Test half an hour on day 1.
		Assert.Equal(new[] { "Write Acme 2,1,0,0,0,0,0", "Test Beta 0,0.5,0,0,0,0,0" }, sheet.Select(l => l.Name + " " + l.CustomFieldValues[0].Value + " " + string.Join(",", l.DailyHours)));

		Ok(Client<ITasks>().Invoke(s => s.ListTasks(Account, "bob", "pw", null, null)));
		string from = TimeTranslation.GetDateTimeString(DateTime.Now.AddHours(-1)), to = TimeTranslation.GetDateTimeString(DateTime.Now.AddHours(1));
		// Filtering on Bob leaves only his ListTasks call, recorded with the method name as its
		// activity.
		var sync = Assert.Single(Ok(reporting.Invoke(s => s.UserSyncs(Account, User, Password, from, to, bobOnly))));
		Assert.Equal(("ListTasks", "Bob", bob), (sync.Activity, sync.User, sync.UserId));
		// Starting an hour ahead with no end leaves out every sync made so far.
		Assert.Empty(Ok(reporting.Invoke(s => s.UserSyncs(Account, User, Password, to, null, null))));
	}

	[Fact]
	public void ARefusedSignInComesBackAsErrorAndChangesNothing()
	{
		var fields = Client<ICustomFields>();
		var refused = fields.Invoke(s => s.CreateCustomField(Account, User, "wrong", "Client", null, null, null, false));
		Assert.StartsWith("Sign-in refused", refused.Error);
		// A refused call still returns a reply, with Response at its default of 0.
		Assert.Equal(0L, refused.Response);
		Assert.NotNull(fields.Invoke(s => s.ListCustomFields("other", User, Password)).Error);
		// The refused create left no field behind.
		Assert.Empty(Ok(fields.Invoke(s => s.ListCustomFields(Account, User, Password))));
	}
}
