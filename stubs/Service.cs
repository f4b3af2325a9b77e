// Stand-in for the time-tracking web service, which can't be had here: the seven contracts, done in
// memory for one account. Program.cs serves it over HTTP and signs each call in; nothing is kept after it stops.
using System;
using System.Collections.Generic;
using System.Linq;
using Caltevan.API;
using Caltevan.Client;
using Caltevan.Client.Assignments;
using Caltevan.Client.ClientReports;
using Caltevan.Client.CustomFields;
using Caltevan.Client.Reporting;
using Caltevan.Client.Users;
using Newtonsoft.Json.Linq;
using Filter = Caltevan.Client.Tasks.CustomFieldFilter;
using Segment = Caltevan.Client.TimeSegments.TimeSegment;
using Task = Caltevan.Client.Tasks.Task;
using Value = Caltevan.Client.Tasks.CustomFieldValue;

namespace StandIn
{
	public class Service : ICustomFields, ITasks, IAssignments, ITimeSegments, IUsers, IClientReports, IReporting
	{
		readonly string account;
		readonly List<CustomField> fields = new List<CustomField>();
		readonly List<Task> tasks = new List<Task>();
		readonly List<Assignment> assignments = new List<Assignment>();
		readonly List<Segment> segments = new List<Segment>();
		readonly List<User> users = new List<User>();
		readonly Dictionary<long, string> passwords = new Dictionary<long, string>();
		readonly List<ClientReport> reports = new List<ClientReport>();
		readonly List<UserSync> syncs = new List<UserSync>();
		long lastFieldId, lastTaskId, lastAssignmentId, lastSegmentId, lastUserId;

		public Service(string account, string login, string password)
		{
			this.account = account;
			CreateAccountUser(account, login, password, login, login, password, null, true, true, false, false, null, null);
		}

		/// <summary>
		/// Returns why the sign-in is refused, or null after recording the call as a sync of its user.
		/// </summary>
		public string SignIn(string accountLogin, string userLogin, string password, string activity)
		{
			var user = users.Find(u => u.Login == userLogin && u.Enabled);
			if (accountLogin != account || user == null || passwords[user.Id] != password)
				return "Sign-in refused: unknown account or user, wrong password, or a disabled user.";
			syncs.Add(new UserSync { Activity = activity, Instant = TimeTranslation.GetDateTimeString(DateTime.Now), User = user.Name, UserId = user.Id });
			return null;
		}

		static FallibleResponse Ok => new FallibleResponse();
		static FallibleResponse Fail(string error) => new FallibleResponse { Error = error };
		static FallibleResponse<T> Fail<T>(string error) => new FallibleResponse<T> { Error = error };
		static string Missing(string kind, object id) => "No " + kind + " with id " + id + ".";
		static T Convert<T>(object item) => JToken.FromObject(item).ToObject<T>();
		static DateTime? Time(string text) => TimeTranslation.GetDateTime(text);
		static bool Within(string instant, string dateFrom, string dateTo) => !(Time(instant) < Time(dateFrom)) && !(Time(instant) >= Time(dateTo));
		static bool Contains(string text, string filter) => string.IsNullOrEmpty(filter) || (text ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
		static bool Keeps(long[] ids, long id) => ids == null || ids.Length == 0 || ids.Contains(id);
		Task TaskWith(long id) => tasks.Find(t => t.Id == id);
		User UserWith(long id) => users.Find(u => u.Id == id);

		bool Keeps(Task task, string taskNameFilter, object customFieldFilters)
			=> Contains(task.Name, taskNameFilter) && (customFieldFilters == null || Convert<Filter[]>(customFieldFilters)
				.All(f => Contains(task.CustomValues.FirstOrDefault(v => v.CustomFieldId == f.customFieldId)?.Value, f.filter)));

		/// <summary>
		/// A task's values, each with its field's current name; values of deleted fields are dropped.
		/// </summary>
		Value[] ValuesOf(Task task) => (from v in task.CustomValues join f in fields on v.CustomFieldId equals f.Id
			select new Value { CustomFieldId = f.Id, CustomFieldName = f.Name, Value = v.Value }).ToArray();

		// Custom fields

		public FallibleResponse<long> CreateCustomField(string accountLogin, string userLogin, string password,
			string name, string notes, string matchPattern, string formatPattern, bool removeMatchFromName)
		{
			fields.Add(new CustomField { Id = ++lastFieldId });
			UpdateCustomField(accountLogin, userLogin, password, lastFieldId, name, notes, matchPattern, formatPattern, removeMatchFromName);
			return lastFieldId;
		}

		public FallibleResponse DeleteCustomField(string accountLogin, string userLogin, string password, long id)
			=> fields.RemoveAll(f => f.Id == id) > 0 ? Ok : Fail(Missing("custom field", id));

		public FallibleResponse<CustomField[]> ListCustomFields(string accountLogin, string userLogin, string password) => fields.ToArray();

		public FallibleResponse UpdateCustomField(string accountLogin, string userLogin, string password, long id,
			string name, string notes, string matchPattern, string formatPattern, bool removeMatchFromName)
		{
			var field = fields.Find(f => f.Id == id);
			if (field == null) return Fail(Missing("custom field", id));
			field.Name = name;
			field.Notes = notes;
			field.MatchPattern = matchPattern;
			field.FormatPattern = formatPattern;
			field.RemoveMatchFromName = removeMatchFromName;
			return Ok;
		}

		// Tasks

		string UnknownField(Caltevan.Client.Tasks.TaskCustomFieldValue[] customValues)
			=> (customValues ?? new Caltevan.Client.Tasks.TaskCustomFieldValue[0]).Where(v => !fields.Any(f => f.Id == v.customFieldId))
				.Select(v => Missing("custom field", v.customFieldId)).FirstOrDefault();

		public FallibleResponse<long> CreateTask(string accountLogin, string userLogin, string password, string name, string notes, Caltevan.Client.Tasks.TaskCustomFieldValue[] customValues)
		{
			var error = UnknownField(customValues);
			if (error != null) return Fail<long>(error);
			tasks.Add(new Task { Id = ++lastTaskId });
			UpdateTask(accountLogin, userLogin, password, lastTaskId, name, notes, customValues);
			return lastTaskId;
		}

		public FallibleResponse DeleteTask(string accountLogin, string userLogin, string password, long id)
		{
			if (tasks.RemoveAll(t => t.Id == id) == 0) return Fail(Missing("task", id));
			assignments.RemoveAll(a => a.TaskId == id);
			segments.RemoveAll(s => s.TaskId == id);
			return Ok;
		}

		public FallibleResponse<Task[]> ListTasks(string accountLogin, string userLogin, string password, string taskNameFilter, Filter[] customFieldFilters)
		{
			tasks.ForEach(t => t.CustomValues = ValuesOf(t));
			return tasks.Where(t => Keeps(t, taskNameFilter, customFieldFilters)).ToArray();
		}

		public FallibleResponse UpdateTask(string accountLogin, string userLogin, string password, long id, string name, string notes, Caltevan.Client.Tasks.TaskCustomFieldValue[] customValues)
		{
			var task = TaskWith(id);
			var error = task == null ? Missing("task", id) : UnknownField(customValues);
			if (error != null) return Fail(error);
			task.Name = name;
			task.Notes = notes;
			task.CustomValues = (customValues ?? new Caltevan.Client.Tasks.TaskCustomFieldValue[0])
				.Select(v => new Value { CustomFieldId = v.customFieldId, Value = v.value }).ToArray();
			return Ok;
		}

		// Assignments

		string UnknownTaskOrUser(IEnumerable<long> taskIds, IEnumerable<long> userIds)
			=> taskIds.Where(id => TaskWith(id) == null).Select(id => Missing("task", id))
				.Concat(userIds.Where(id => UserWith(id) == null).Select(id => Missing("user", id))).FirstOrDefault();

		string UnknownAssignment(long[] assignmentIds)
			=> assignmentIds.Where(id => !assignments.Any(a => a.Id == id)).Select(id => Missing("assignment", id)).FirstOrDefault();

		public FallibleResponse CreateAssignments(string accountLogin, string userLogin, string password, long[] taskIds, long[] userIds, string due, long? estimate)
		{
			var error = UnknownTaskOrUser(taskIds, userIds);
			if (error != null) return Fail(error);
			foreach (var taskId in taskIds)
				foreach (var userId in userIds)
					assignments.Add(new Assignment { Id = ++lastAssignmentId, TaskId = taskId, UserId = userId, Due = due, Estimate = estimate });
			return Ok;
		}

		public FallibleResponse DeleteAssignments(string accountLogin, string userLogin, string password, long[] assignmentIds)
		{
			var error = UnknownAssignment(assignmentIds);
			if (error != null) return Fail(error);
			assignments.RemoveAll(a => assignmentIds.Contains(a.Id));
			return Ok;
		}

		public FallibleResponse<Assignment[]> ListAssignments(string accountLogin, string userLogin, string password, AssignmentQueryType assignmentType, string taskNameFilter, Caltevan.Client.Assignments.CustomFieldFilter[] customFieldFilters, long[] userIds)
		{
			foreach (var a in assignments)
			{
				var task = TaskWith(a.TaskId);
				a.TaskName = task.Name;
				a.TaskCustomValues = Convert<Caltevan.Client.Assignments.CustomFieldValue[]>(ValuesOf(task));
				a.UserName = UserWith(a.UserId).Name;
				a.Time = segments.Where(s => s.TaskId == a.TaskId && s.UserId == a.UserId).Sum(s => s.Duration);
			}
			return assignments.Where(a => Keeps(TaskWith(a.TaskId), taskNameFilter, customFieldFilters) && Keeps(userIds, a.UserId) && Is(a, assignmentType)).ToArray();
		}

		static bool Is(Assignment assignment, AssignmentQueryType assignmentType)
		{
			var due = Time(assignment.Due);
			var complete = Time(assignment.Complete);
			switch (assignmentType)
			{
				case AssignmentQueryType.Incomplete: return complete == null;
				case AssignmentQueryType.PastDue: return complete == null && due < DateTime.Now;
				case AssignmentQueryType.Complete: return complete != null;
				case AssignmentQueryType.OnTime: return complete <= due;
				case AssignmentQueryType.Late: return complete > due;
				case AssignmentQueryType.OverCost: return assignment.Time > assignment.Estimate;
				case AssignmentQueryType.Unscheduled: return string.IsNullOrEmpty(assignment.Due);
				default: return true;
			}
		}

		public FallibleResponse UpdateAssignments(string accountLogin, string userLogin, string password, long[] assignmentIds, string due, long? estimate)
		{
			var error = UnknownAssignment(assignmentIds);
			if (error != null) return Fail(error);
			foreach (var a in assignments.Where(a => assignmentIds.Contains(a.Id)))
			{
				a.Due = due;
				a.Estimate = estimate;
			}
			return Ok;
		}

		// Time segments

		string SegmentError(long taskId, string start, string end)
			=> TaskWith(taskId) == null ? Missing("task", taskId)
				: Time(start) == null || Time(end) == null ? "Unreadable start or end: " + start + ", " + end : null;

		public FallibleResponse<long> CreateTimeSegment(string accountLogin, string userLogin, string password, long userId, long taskId, string start, string end, string notes)
		{
			var error = UnknownTaskOrUser(new long[0], new[] { userId }) ?? SegmentError(taskId, start, end);
			if (error != null) return Fail<long>(error);
			segments.Add(new Segment { Id = ++lastSegmentId, UserId = userId });
			UpdateTimeSegment(accountLogin, userLogin, password, lastSegmentId, taskId, start, end, notes);
			return lastSegmentId;
		}

		public FallibleResponse DeleteTimeSegment(string accountLogin, string userLogin, string password, long id)
			=> segments.RemoveAll(s => s.Id == id) > 0 ? Ok : Fail(Missing("time segment", id));

		/// <summary>
		/// The segments that the filters keep, in order of start, with their task's and user's names.
		/// </summary>
		List<Segment> Kept(string taskNameFilter, object customFieldFilters, string dateFrom, string dateTo, long[] userIds)
		{
			var kept = segments.Where(s => Keeps(TaskWith(s.TaskId), taskNameFilter, customFieldFilters) && Keeps(userIds, s.UserId)
				&& Within(s.Start, dateFrom, dateTo)).OrderBy(s => Time(s.Start)).ToList();
			foreach (var s in kept)
			{
				var task = TaskWith(s.TaskId);
				s.TaskName = task.Name;
				s.TaskCustomValues = Convert<Caltevan.Client.TimeSegments.CustomFieldValue[]>(ValuesOf(task));
				s.UserName = UserWith(s.UserId).Name;
			}
			return kept;
		}

		public FallibleResponse<Segment[]> ListTimeSegments(string accountLogin, string userLogin, string password, long? limit, string taskNameFilter, Caltevan.Client.TimeSegments.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds)
		{
			var kept = Kept(taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds);
			return (limit == null ? kept : kept.Take((int)limit)).ToArray();
		}

		public FallibleResponse<Segment[]> ListUninvoicedTimeSegments(string accountLogin, string userLogin, string password, long? limit, string taskNameFilter, Caltevan.Client.TimeSegments.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds)
			=> ListTimeSegments(accountLogin, userLogin, password, limit, taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds);

		public FallibleResponse UpdateTimeSegment(string accountLogin, string userLogin, string password, long id, long taskId, string start, string end, string notes)
		{
			var segment = segments.Find(s => s.Id == id);
			var error = segment == null ? Missing("time segment", id) : SegmentError(taskId, start, end);
			if (error != null) return Fail(error);
			segment.TaskId = taskId;
			segment.Start = start;
			segment.End = end;
			segment.Notes = notes;
			segment.Duration = TimeTranslation.GetTimeSpanLong(Time(end).Value - Time(start).Value);
			return Ok;
		}

		// Users

		void SetUser(User user, string name, string login, string password, string email, bool enabled)
		{
			user.Name = name;
			user.Login = login;
			user.Email = email;
			user.Enabled = enabled;
			passwords[user.Id] = password;
		}

		public FallibleResponse<long> CreateAccountUser(string accessAccountLogin, string accessUserLogin, string accessPassword, string name, string login, string password,
			string email, bool enabled, bool admin, bool fiscal, bool manager, long[] supervisorIds, long[] superviseeIds)
		{
			users.Add(new AccountUser { Id = ++lastUserId });
			UpdateAccountUser(accessAccountLogin, accessUserLogin, accessPassword, lastUserId, name, login, password, email, enabled, admin, fiscal, manager, supervisorIds, superviseeIds);
			return lastUserId;
		}

		public FallibleResponse<long> CreateClientUser(string accessAccountLogin, string accessUserLogin, string accessPassword, string name, string login, string password,
			string email, bool enabled, string clientOrganization, string clientInvoiceAddress)
		{
			users.Add(new ClientUser { Id = ++lastUserId });
			UpdateClientUser(accessAccountLogin, accessUserLogin, accessPassword, lastUserId, name, login, password, email, enabled, clientOrganization, clientInvoiceAddress);
			return lastUserId;
		}

		public FallibleResponse<AccountUser[]> ListAccountUsers(string accountLogin, string userLogin, string password) => users.OfType<AccountUser>().ToArray();

		public FallibleResponse<ClientUser[]> ListClientUsers(string accountLogin, string userLogin, string password) => users.OfType<ClientUser>().ToArray();

		public FallibleResponse UpdateAccountUser(string accessAccountLogin, string accessUserLogin, string accessPassword, long id, string name, string login, string password,
			string email, bool enabled, bool admin, bool fiscal, bool manager, long[] supervisorIds, long[] superviseeIds)
		{
			var user = users.OfType<AccountUser>().FirstOrDefault(u => u.Id == id);
			if (user == null) return Fail(Missing("account user", id));
			SetUser(user, name, login, password, email, enabled);
			user.Admin = admin;
			user.Fiscal = fiscal;
			user.Manager = manager;
			user.SupervisorIds = supervisorIds;
			user.SuperviseeIds = superviseeIds;
			return Ok;
		}

		public FallibleResponse UpdateClientUser(string accessAccountLogin, string accessUserLogin, string accessPassword, long id, string name, string login, string password,
			string email, bool enabled, string clientOrganization, string clientInvoiceAddress)
		{
			var user = users.OfType<ClientUser>().FirstOrDefault(u => u.Id == id);
			if (user == null) return Fail(Missing("client user", id));
			SetUser(user, name, login, password, email, enabled);
			user.ClientOrganization = clientOrganization;
			user.ClientInvoiceAddress = clientInvoiceAddress;
			return Ok;
		}

		// Client reports

		public FallibleResponse DeleteClientReport(string accountLogin, string userLogin, string password, Guid id)
			=> reports.RemoveAll(r => r.Id == id) > 0 ? Ok : Fail(Missing("client report", id));

		public FallibleResponse<Guid> CreateClientReport(string accountLogin, string userLogin, string password, ClientReportType reportType, long[] delineations, string taskNameFilter,
			Caltevan.Client.ClientReports.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds, long[] clientUserIds, string name, string description, bool displayNotes)
		{
			var report = new ClientReport { Id = Guid.NewGuid(), ReportType = reportType };
			reports.Add(report);
			UpdateClientReport(accountLogin, userLogin, password, report.Id, delineations, taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds, clientUserIds, name, description, displayNotes);
			return report.Id;
		}

		public FallibleResponse UpdateClientReport(string accountLogin, string userLogin, string password, Guid id, long[] delineations, string taskNameFilter,
			Caltevan.Client.ClientReports.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds, long[] clientUserIds, string name, string description, bool displayNotes)
		{
			var report = reports.Find(r => r.Id == id);
			if (report == null) return Fail(Missing("client report", id));
			report.Delineations = delineations;
			report.TaskNameFilter = taskNameFilter;
			report.CustomFieldFilters = customFieldFilters;
			report.DateFrom = dateFrom;
			report.DateTo = dateTo;
			report.UserIds = userIds;
			report.ClientUserIds = clientUserIds;
			report.Name = name;
			report.Description = description;
			report.DisplayNotes = displayNotes;
			return Ok;
		}

		public FallibleResponse<ClientReport> GetClientReport(string accountLogin, string userLogin, string password, Guid id)
			=> reports.Find(r => r.Id == id) ?? Fail<ClientReport>(Missing("client report", id));

		public FallibleResponse<ClientReportListing[]> ListClientReports(string accountLogin, string userLogin, string password)
			=> reports.Select(r => new ClientReportListing
			{
				Id = r.Id,
				Name = r.Name,
				Description = r.Description,
				ClientReportType = r.ReportType,
				For = string.Join(", ", users.OfType<ClientUser>().Where(u => r.ClientUserIds?.Contains(u.Id) == true).Select(u => u.Name))
			}).ToArray();

		// Reporting

		/// <summary>
		/// "Task" gives the task's name, "User" the user's, anything else the task's value for the custom field of that name.
		/// </summary>
		static string Key(Segment segment, string breakdownBy)
			=> breakdownBy == "Task" ? segment.TaskName : breakdownBy == "User" ? segment.UserName
				: segment.TaskCustomValues.FirstOrDefault(v => v.CustomFieldName == breakdownBy)?.Value ?? "";

		public FallibleResponse<PieSlice[]> Breakdown(string accountLogin, string userLogin, string password, string breakdownBy,
			string taskNameFilter, Caltevan.Client.Reporting.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds)
			=> Kept(taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds).GroupBy(s => Key(s, breakdownBy))
				.Select(g => new PieSlice { Name = g.Key, Seconds = g.Sum(s => s.Duration) }).ToArray();

		public FallibleResponse<GridTable> Grid(string accountLogin, string userLogin, string password, string breakdownBy1, string breakdownBy2,
			string taskNameFilter, Caltevan.Client.Reporting.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds)
		{
			var kept = Kept(taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds);
			var headers = kept.Select(s => Key(s, breakdownBy2)).Distinct().ToArray();
			Func<string, IEnumerable<Segment>, GridRow> row = (name, rowSegments) =>
			{
				var hours = headers.Select(h => rowSegments.Where(s => Key(s, breakdownBy2) == h).Sum(s => s.Duration) / 3600.0).ToArray();
				return new GridRow { Name = name, Hours = hours, Total = hours.Sum() };
			};
			return new GridTable { Headers = headers, Rows = kept.GroupBy(s => Key(s, breakdownBy1)).Select(g => row(g.Key, g)).ToArray(), Footer = row("Total", kept) };
		}

		public FallibleResponse<Caltevan.Client.Reporting.TimeSegment[]> TimeLog(string accountLogin, string userLogin, string password,
			string taskNameFilter, Caltevan.Client.Reporting.CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds)
			=> Convert<Caltevan.Client.Reporting.TimeSegment[]>(Kept(taskNameFilter, customFieldFilters, dateFrom, dateTo, userIds));

		public FallibleResponse<TimesheetLine[]> Timesheet(string accountLogin, string userLogin, string password, string startDate,
			string breakdownBy, string taskNameFilter, Caltevan.Client.Reporting.CustomFieldFilter[] customFieldFilters, long[] userIds)
		{
			var start = Time(startDate);
			if (start == null) return Fail<TimesheetLine[]>("Unreadable start date: " + startDate);
			return Kept(taskNameFilter, customFieldFilters, startDate, TimeTranslation.GetDateTimeString(start.Value.AddDays(7)), userIds)
				.GroupBy(s => Key(s, breakdownBy)).Select(g => new TimesheetLine
				{
					Name = g.Key,
					CustomFieldValues = breakdownBy == "Task" ? Convert<Caltevan.Client.Reporting.CustomFieldValue[]>(g.First().TaskCustomValues) : null,
					DailyHours = Enumerable.Range(0, 7).Select(day => g.Where(s => (Time(s.Start).Value - start.Value).Days == day).Sum(s => s.Duration) / 3600.0).ToArray()
				}).ToArray();
		}

		public FallibleResponse<UserSync[]> UserSyncs(string accountLogin, string userLogin, string password, string dateFrom, string dateTo, long[] userIds)
			=> syncs.Where(s => Keeps(userIds, s.UserId) && Within(s.Instant, dateFrom, dateTo)).ToArray();
	}
}
