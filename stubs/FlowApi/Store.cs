// The replacement server's stored state (one JSON file under the data folder) and the content it
// serves (content.json beside the program). Both files use snake_case names.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


public class State
{
	public int NextId { get; set; } = 1;
	public List<User> Users { get; set; } = new();
	public Dictionary<string, string> Tokens { get; set; } = new();  // token -> user id
	public Dictionary<string, string> Links { get; set; } = new();   // link token -> "confirm:id" or "reset:id"
}

public class User
{
	public string Id { get; set; } = "";
	public string Email { get; set; } = "";
	public string PasswordHash { get; set; } = "";
	public string Lang { get; set; } = "en";
	public string TimeZone { get; set; } = "UTC";
	public DateTimeOffset Created { get; set; }
	public bool EmailConfirmed { get; set; }
	public bool PrivacyApproved { get; set; }
	public bool TermsOfUseApproved { get; set; }
	public bool NornezaAccepted { get; set; }
	public List<Run> Runs { get; set; } = new();
	public List<ScheduleItem> Schedule { get; set; } = new();
	public List<Event> Events { get; set; } = new();
	public List<DateTimeOffset> Resets { get; set; } = new();
	public Dictionary<string, DateTimeOffset> Dismissed { get; set; } = new();  // "item_type|key" -> when
	public List<MadrsResult> Madrs { get; set; } = new();
	public List<JObject> Phq9 { get; set; } = new();
	public List<JObject> PromoterScores { get; set; } = new();
	public Dictionary<string, JObject> Features { get; set; } = new();
	public DateTimeOffset? ScheduledStimulation { get; set; }
	public List<DateTimeOffset> LicenceAttempts { get; set; } = new();
	public List<ClinicConnection> Clinics { get; set; } = new();
	public List<JObject> AppInstances { get; set; } = new();
}

/// <summary>One run of a chat session by a user; its messages are nodes of the session script.</summary>
public class Run
{
	public string Id { get; set; } = "";
	public string Session { get; set; } = "";
	public string Status { get; set; } = "running";
	public DateTimeOffset Started { get; set; }
	public DateTimeOffset? Finished { get; set; }
	public List<RunMessage> Messages { get; set; } = new();
}

public class RunMessage
{
	public string Id { get; set; } = "";
	public string Node { get; set; } = "";
	public List<string>? Keys { get; set; }
	public JToken? Value { get; set; }
	public string? ScheduleItem { get; set; }
}

public class ScheduleItem
{
	public string Id { get; set; } = "";
	public string ItemType { get; set; } = "";
	public string Title { get; set; } = "";
	public string Text { get; set; } = "";
	public DateTimeOffset DateScheduled { get; set; }
	public bool Remind { get; set; }
	public string Source { get; set; } = "";  // "stimulation", or the id of the run that made it
	public DateTimeOffset Created { get; set; }
}

public class Event
{
	public string EventId { get; set; } = "";
	public string Type { get; set; } = "";
	public string Device { get; set; } = "";
	public DateTimeOffset DateLogged { get; set; }
	public double Value { get; set; }
	public JToken? Data { get; set; }
}

public class MadrsResult
{
	public DateTimeOffset Datetime { get; set; }
	public int?[] Scores { get; set; } = new int?[9];
	public int SecondsSpent { get; set; }
	public int TotalScore => Scores.Sum(s => s ?? 0);
}

public class ClinicConnection
{
	public string ClinicId { get; set; } = "";
	public string Status { get; set; } = "pending";
	public DateTimeOffset DateCreated { get; set; }
	public DateTimeOffset? DateJoined { get; set; }
}

public class Content
{
	public int CompletedSessionSeconds { get; set; }
	public int LatestAppBuild { get; set; }
	public List<string> CommonPasswords { get; set; } = new();
	public List<string> BlockedDomains { get; set; } = new();
	public Dictionary<string, Page> Privacy { get; set; } = new();
	public Dictionary<string, string> Titles { get; set; } = new();
	public List<Session> Sessions { get; set; } = new();
	public List<Course> Courses { get; set; } = new();
	public List<JObject> Videos { get; set; } = new();
	public string MinFirmwareVersion { get; set; } = "";
	public List<Firmware> Firmware { get; set; } = new();
	public JObject Clinic { get; set; } = new();
	public JObject Clinician { get; set; } = new();
}

public class Page
{
	public string Title { get; set; } = "";
	public string Text { get; set; } = "";
}

public class Session
{
	public string Id { get; set; } = "";
	public string Key { get; set; } = "";
	public string Type { get; set; } = "chat-session";
	public string Title { get; set; } = "";
	public int Index { get; set; }
	public string Icon { get; set; } = "";
	public bool Mandatory { get; set; }
	public List<Node> Messages { get; set; } = new();

	public Node Node(string id) => Messages.First(n => n.Id == id);

	/// <summary>The node after <paramref name="node"/>: the chosen option's, the node's own, or the next one listed; null at the end.</summary>
	public string? NextOf(Node node, Option? chosen)
	{
		if (node.End) return null;
		if (chosen?.Next != null) return chosen.Next;
		if (node.Next != null) return node.Next;
		int i = Messages.IndexOf(node);
		return i + 1 < Messages.Count ? Messages[i + 1].Id : null;
	}
}

public class Node
{
	public string Id { get; set; } = "";
	public string Text { get; set; } = "";
	public string Type { get; set; } = "";
	public JObject? Media { get; set; }
	public string ResponseType { get; set; } = "default-options";
	public List<Option>? Options { get; set; }
	public int MinNumResponses { get; set; } = -1;
	public int MaxNumResponses { get; set; } = -1;
	public string ActivityType { get; set; } = "base";
	public JObject? ActivityState { get; set; }
	public Page? Reminder { get; set; }  // schedule item made by a datetime answer
	public string? Next { get; set; }
	public bool End { get; set; }

	public bool NeedsResponse => ResponseType != "default-options" || Options is { Count: > 0 };
	public bool IsActivity => ActivityType != "base" || Media != null;
}

public class Option
{
	public string Key { get; set; } = "";
	public string Text { get; set; } = "";
	public string? Next { get; set; }
}

public class Course
{
	public string Title { get; set; } = "";
	public string Summary { get; set; } = "";
	public string Description { get; set; } = "";
	public string Image { get; set; } = "";
	public string Color { get; set; } = "";
	public List<string> Sessions { get; set; } = new();
}

public class Firmware
{
	public string DeviceType { get; set; } = "";
	public string Version { get; set; } = "";
	public string VersionName { get; set; } = "";
	public string Title { get; set; } = "";
	public string Description { get; set; } = "";
	public bool Required { get; set; }
	public bool Recovery { get; set; }
}

public static class Files
{
	public static readonly JsonSerializerSettings Settings = new()
	{
		ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
		DateParseHandling = DateParseHandling.None,
		Formatting = Formatting.Indented,
	};

	public static T Load<T>(string path) where T : new() =>
		File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings) ?? new T() : new T();
}
