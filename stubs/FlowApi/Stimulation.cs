// The api/v2/ endpoints for stimulation (events, next stimulation, schedule, init, firmware),
// questionnaires, profile, licence (always refused) and clinics.
//
// Schedule rules: a day is a completed session when its "stimulation" events add up to
// content.completed_session_seconds; a period starts at the first stimulation day and at each reset;
// its first 3 weeks allow 5 sessions a week, later weeks 2, and at most one session a day.
using System.Globalization;
using Newtonsoft.Json.Linq;


public partial class Api
{
	const int LicenceAttempts = 5;
	static readonly TimeSpan LicenceAttemptWindow = TimeSpan.FromHours(24);
	static readonly TimeSpan ResetBreak = TimeSpan.FromDays(14);

	record Week(int Period, int Index, DateTime Start, DateTime End, int Quota, int Completed, bool Over, bool Current, bool OpenToday);

	#region Days and weeks

	static TimeZoneInfo? TimeZoneOf(string? id)
	{
		try { return id == null ? null : TimeZoneInfo.FindSystemTimeZoneById(id); }
		catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { return null; }
	}

	static DateTime Day(User u, DateTimeOffset time) => TimeZoneInfo.ConvertTime(time, TimeZoneOf(u.TimeZone) ?? TimeZoneInfo.Utc).Date;

	static DateTimeOffset Midnight(User u, DateTime day) => new(day, (TimeZoneOf(u.TimeZone) ?? TimeZoneInfo.Utc).GetUtcOffset(day));

	static IEnumerable<Event> Stimulations(User u) => u.Events.Where(e => e.Type == "stimulation");

	HashSet<DateTime> CompletedDays(User u) => Stimulations(u).GroupBy(e => Day(u, e.DateLogged))
		.Where(g => g.Sum(e => e.Value) >= content.CompletedSessionSeconds).Select(g => g.Key).ToHashSet();

	static List<DateTime> PeriodStarts(User u)
	{
		var starts = new List<DateTime> { Stimulations(u).Any() ? Stimulations(u).Min(e => Day(u, e.DateLogged)) : Day(u, Now) };
		starts.AddRange(u.Resets.Select(r => Day(u, r)));
		return starts.Distinct().Order().ToList();
	}

	/// <summary>The week of its period that holds <paramref name="day"/>: its first day, the day after it (or the next period's start) and its quota.</summary>
	static (DateTime Start, DateTime End, int Quota) WeekOf(List<DateTime> starts, DateTime day)
	{
		int period = Math.Max(0, starts.FindLastIndex(s => s <= day));
		int week = Math.Max(0, (day - starts[period]).Days / 7);
		var start = starts[period].AddDays(7 * week);
		var end = period + 1 < starts.Count && starts[period + 1] < start.AddDays(7) ? starts[period + 1] : start.AddDays(7);
		return (start, end, week < 3 ? 5 : 2);
	}

	static bool CanStimulateOn(DateTime day, HashSet<DateTime> done, List<DateTime> starts)
	{
		var (start, end, quota) = WeekOf(starts, day);
		return !done.Contains(day) && done.Count(d => d >= start && d < end) < quota;
	}

	DateTimeOffset Earliest(User u)
	{
		var done = CompletedDays(u);
		var starts = PeriodStarts(u);
		var day = Day(u, Now);
		while (!CanStimulateOn(day, done, starts)) day = day.AddDays(1);
		return Midnight(u, day);
	}

	IEnumerable<Week> Weeks(User u)
	{
		var done = CompletedDays(u);
		var starts = PeriodStarts(u);
		var today = Day(u, Now);
		for (int period = 0; period < starts.Count; period++)
		{
			DateTime? next = period + 1 < starts.Count ? starts[period + 1] : null;
			int count = next != null
				? Math.Max(1, (int)Math.Ceiling((next.Value - starts[period]).Days / 7.0))
				: Math.Max(12, (today - starts[period]).Days / 7 + 1);
			for (int i = 0; i < count; i++)
			{
				var start = starts[period].AddDays(7 * i);
				var end = next != null && next < start.AddDays(7) ? next.Value : start.AddDays(7);
				bool current = start <= today && today < end;
				yield return new Week(period, i, start, end, i < 3 ? 5 : 2, done.Count(d => d >= start && d < end),
					end <= today, current, current && CanStimulateOn(today, done, starts));
			}
		}
	}

	int ActivationProgress(User u)
	{
		var start = PeriodStarts(u)[^1];
		return Math.Min(15, CompletedDays(u).Count(d => d >= start && d < start.AddDays(21)));
	}

	string ResetBlock(User u)
	{
		if (!Stimulations(u).Any()) return "never-stimulated";
		if (u.Resets.Any(r => Now - r < ResetBreak)) return "not-enough-time-since-reset";
		if (Now - Stimulations(u).Max(e => e.DateLogged) < ResetBreak) return "stimulated-too-much";
		return "";
	}

	bool ResetOffered(User u) => ResetBlock(u) == "" &&
		!(u.Dismissed.TryGetValue("stimulation-reset-available-alert|", out var when) && when > Stimulations(u).Max(e => e.DateLogged));

	bool Completed(User u, ScheduleItem item) => item.Source == "stimulation"
		? Stimulations(u).Any(e => Day(u, e.DateLogged) >= Day(u, item.DateScheduled))
		: item.ItemType == "treatment-session"
			? u.Runs.Any(r => r.Id != item.Source && r.Finished > item.Created)
			: item.DateScheduled <= Now;

	#endregion

	#region Stimulation

	Reply PutEvents(User u, JToken? json)
	{
		if (json is not JArray events) throw Invalid("events");
		foreach (var e in events.OfType<JObject>())
		{
			string? id = (string?)e["event_id"];
			if (id == null || u.Events.Any(x => x.EventId == id)) continue;
			u.Events.Add(new Event
			{
				EventId = id,
				Type = (string?)e["type"] ?? "",
				Device = (string?)e["device"] ?? "",
				DateLogged = DateTimeOffset.TryParse((string?)e["date_logged"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var logged) ? logged : Now,
				Value = (double?)e["value"] ?? 0,
				Data = e["data"],
			});
		}
		return Reply.Json(new { });
	}

	Reply PutNextStimulation(User u, JObject input)
	{
		if (!DateTimeOffset.TryParse((string?)input["datetime"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var when))
			throw Invalid("datetime");
		u.ScheduledStimulation = when.ToUniversalTime();
		u.Schedule.RemoveAll(i => i.Source == "stimulation" && !Completed(u, i));
		u.Schedule.Add(new ScheduleItem
		{
			Id = ScheduleItemId(),
			ItemType = "generic",
			Title = content.Titles["stimulation-reminder"],
			Text = content.Titles["stimulation-reminder-text"],
			DateScheduled = when.ToUniversalTime(),
			Remind = (bool?)input["remind"] == true,
			Source = "stimulation",
			Created = Now,
		});
		return Reply.Json(new { });
	}

	Reply StimulationSchedule(User u)
	{
		string block = ResetBlock(u);
		return Reply.Json(new
		{
			periods = Weeks(u).GroupBy(w => w.Period).Select(period => new
			{
				max_num_intensive_per_week = 5,
				max_num_maintenance_per_week = 2,
				num_intensive_weeks = 3,
				weeks = period.Select(w => new
				{
					week_start_datetime = Midnight(u, w.Start),
					week_end_datetime = Midnight(u, w.End).AddSeconds(-1),
					week_index = w.Index,
					sessions = Enumerable.Repeat("completed", w.Completed)
						.Concat(w.OpenToday ? new[] { "waiting-today" } : Array.Empty<string>())
						.Concat(Enumerable.Repeat(w.Over ? "missed" : "waiting", Math.Max(0, w.Quota - w.Completed - (w.OpenToday ? 1 : 0))))
						.Select(status => new { status }),
				}),
			}),
			stimulated_time = (int)Stimulations(u).Sum(e => e.Value),
			can_reset = block == "",
			reset_block_type = block,
		});
	}

	Reply ResetStimulation(User u)
	{
		string block = ResetBlock(u);
		if (block != "")
			throw new ApiError(400, "reset-not-allowed", "The stimulation schedule cannot be reset now.", new { reset_block_type = block });
		u.Resets.Add(Now);
		return Reply.Json(new { });
	}

	/// <summary>Always refuses: an outdated firmware first, otherwise the missing licence.</summary>
	Reply InitStimulation(JObject input, string baseUrl)
	{
		if (!long.TryParse((string?)input["firmware"], out long firmware)) throw Invalid("firmware");
		if (firmware < long.Parse(content.MinFirmwareVersion))
		{
			var newest = content.Firmware.Where(f => f.DeviceType == (string?)input["device_type"] && !f.Recovery)
				.MaxBy(f => long.Parse(f.Version)) ?? content.Firmware.First(f => f.Recovery);
			throw new ApiError(403, "stimulation-blocked", "The headset firmware must be updated.",
				new { block_type = "needs-firmware-update", firmware_update = FirmwareJson(newest, baseUrl) });
		}
		throw new ApiError(403, "stimulation-blocked", "No licence is active for this account.",
			new { block_type = "no-license", is_subscription = false });
	}

	#endregion

	#region Questionnaires, profile

	static int?[] Scores(JObject input, int max)
	{
		if (input["scores"] is not JArray scores || scores.Count != 9) throw Invalid("scores");
		return scores.Select(s => s.Type == JTokenType.Null ? null
			: s.Type == JTokenType.Integer && (int)s >= 0 && (int)s <= max ? (int?)(int)s : throw Invalid("scores")).ToArray();
	}

	static object MadrsJson(MadrsResult m) => new
	{
		datetime = m.Datetime,
		scores = m.Scores,
		total_score = m.TotalScore,
		seconds_spent = m.SecondsSpent,
		severity = m.TotalScore <= 12 ? "minimal" : m.TotalScore <= 19 ? "mild" : m.TotalScore <= 34 ? "moderate" : "severe",
		suicidal_risk = m.Scores[8] >= 4,
	};

	Reply Madrs(User u, JObject input)
	{
		var result = new MadrsResult { Datetime = Now, Scores = Scores(input, 6), SecondsSpent = (int?)input["seconds_spent"] ?? 0 };
		u.Madrs.Add(result);
		return Reply.Json(new { total_score = result.TotalScore, madrs_results = u.Madrs.Select(MadrsJson) });
	}

	Reply Phq9(User u, JObject input)
	{
		u.Phq9.Add(new JObject { ["datetime"] = Now.ToString("o"), ["scores"] = new JArray(Scores(input, 3)), ["seconds_spent"] = (int?)input["seconds_spent"] ?? 0 });
		return Reply.Json(new { });
	}

	Reply PromoterScore(User u, JObject input)
	{
		if (input["score"]?.Type != JTokenType.Integer || (int)input["score"]! is < 0 or > 10) throw Invalid("score");
		u.PromoterScores.Add(new JObject { ["datetime"] = Now.ToString("o"), ["score"] = input["score"], ["feedback"] = (string?)input["feedback"] ?? "" });
		return Reply.Json(new { });
	}

	Reply Profile(User u)
	{
		var today = Day(u, Now);
		return Reply.Json(new
		{
			completed_tasks = u.Schedule.Count(i => Completed(u, i)),
			completed_sessions = u.Runs.Count(r => r.Status == "finished"),
			stimulated_time = (int)Stimulations(u).Sum(e => e.Value),
			stimulation_weeks = Weeks(u).Where(w => w.Start <= today).Select(w => new
			{
				week_start_datetime = Midnight(u, w.Start),
				week_end_datetime = Midnight(u, w.End).AddSeconds(-1),
				sessions_completed = w.Completed,
				sessions_missed = w.Over ? Math.Max(0, w.Quota - w.Completed) : 0,
			}),
			madrs_results = u.Madrs.Select(MadrsJson),
		});
	}

	#endregion

	#region Licence (always refused), clinics

	Reply RegisterLicenceOwner(User u, JObject input)
	{
		if (string.IsNullOrWhiteSpace((string?)input["license_token"])) throw Invalid("license_token");
		u.LicenceAttempts.RemoveAll(t => Now - t >= LicenceAttemptWindow);
		bool locked = u.LicenceAttempts.Count >= LicenceAttempts;
		if (!locked) u.LicenceAttempts.Add(Now);
		var meta = new { num_attempts_remaining = LicenceAttempts - u.LicenceAttempts.Count, attempts_reset_datetime = u.LicenceAttempts.Min() + LicenceAttemptWindow };
		throw locked
			? new ApiError(403, "user-not-allowed", "Too many activation attempts.", meta)
			: new ApiError(404, "not-found", "No licence has this activation code.", meta);
	}

	Reply ResendActivationCode(JObject input)
	{
		string email = ((string?)input["email"] ?? "").Trim().ToLowerInvariant();
		if (!email.Contains('@')) throw Invalid("email");
		Console.WriteLine($"--- activation code asked for {email}: no licence was bought with this address, so no e-mail is sent.");
		return Reply.Json(new { });
	}

	static ApiError MemberRefusal(string action) =>
		new(403, "user-not-allowed", "Licence accounts are not available on this server.", new { action, license = (object?)null });

	JObject ClinicianJson()
	{
		var clinician = (JObject)content.Clinician.DeepClone();
		clinician["status"] = "active";
		clinician["clinic"] = content.Clinic;
		return clinician;
	}

	object ClinicConnectionJson(ClinicConnection c) => new
	{
		clinic = content.Clinic,
		invited_by = ClinicianJson(),
		status = c.Status,
		date_created = c.DateCreated,
		date_joined = c.DateJoined,
	};

	Reply AnswerClinic(User u, JObject input)
	{
		var connection = u.Clinics.FirstOrDefault(c => c.ClinicId == (string?)input["clinic_id"] && c.Status == "pending") ?? throw NotFound();
		bool accepted = (bool?)input["is_accepted"] ?? throw Invalid("is_accepted");
		connection.Status = accepted ? "active" : "dismissed";
		connection.DateJoined = accepted ? Now : null;
		return Reply.Json(new { });
	}

	Reply SetNorneza(User u, JObject input)
	{
		u.NornezaAccepted = (bool?)input["accepted"] ?? throw Invalid("accepted");
		return Reply.Json(new { accepted = u.NornezaAccepted });
	}

	#endregion
}
