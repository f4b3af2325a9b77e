// Example: creates a custom field and a task carrying a value for it, then lists the tasks.
// Usage: mono Example.exe URL ACCOUNT USER PASSWORD
using System;
using System.Linq;
using Caltevan.API;
using Caltevan.Client;
using Caltevan.Client.Tasks;
using Scaffold.Client;

static class Program
{
	static void Main(string[] args)
	{
		string account = args[1], user = args[2], password = args[3];
		var fields = new ServiceClient<ICustomFields>(args[0]);
		var tasks = new ServiceClient<ITasks>(args[0]);

		var field = fields.Invoke(s => s.CreateCustomField(account, user, password, "Client", "Who pays", null, null, false));
		if (field.Error != null) throw new Exception(field.Error);
		var values = new[] { new TaskCustomFieldValue { customFieldId = field.Response, value = "Acme" } };
		var task = tasks.Invoke(s => s.CreateTask(account, user, password, "Write the report", "First draft", values));
		if (task.Error != null) throw new Exception(task.Error);

		var listing = tasks.Invoke(s => s.ListTasks(account, user, password, null, null));
		if (listing.Error != null) throw new Exception(listing.Error);
		foreach (var t in listing.Response)
			Console.WriteLine(t.Id + " " + t.Name + ": " + string.Join(", ", t.CustomValues.Select(v => v.CustomFieldName + " = " + v.Value)));
	}
}
