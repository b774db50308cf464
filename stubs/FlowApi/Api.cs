// The api/v2/ endpoints: accounts, home overview, courses, archive and chat sessions.
// Stimulation, questionnaires, licence and clinics are in Stimulation.cs.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;


public partial class Api
{
	static DateTimeOffset Now => DateTimeOffset.UtcNow;

	Reply Route(string method, string[] p, JObject input, JToken? json, string? token, string baseUrl)
	{
		switch (method, p)
		{
			case ("POST", ["auth"]): return Login(input);
			case ("POST", ["register"]): return Register(input, baseUrl);
			case ("POST", ["reset_password"]): return ResetPassword(input, baseUrl);
		}
		var u = UserOf(token) ?? throw Unauthorized();
		if (TimeZoneOf((string?)input["timezone"]) != null) u.TimeZone = (string)input["timezone"]!;

		return (method, p) switch
		{
			("GET", ["user"]) => Reply.Json(UserJson(u)),
			("POST", ["agreements"]) => Agree(u, input),
			("POST", ["resend_confirmation_email"]) => SendConfirmation(u, baseUrl),
			("POST", ["user", "delete"]) => DeleteUser(u, input),
			("POST", ["user", "feature"]) => SetFeature(u, input),
			("POST", ["app_instance"]) => AppInstance(u, input),
			("GET", ["treatment_session", "resumable", .. var id]) => Reply.Json(new
				{ session_id = u.Runs.LastOrDefault(r => r.Status != "finished" && (id.Length == 0 || r.Session == id[0]))?.Id }),
			("POST", ["treatment_session"]) => StartSession(u, input, baseUrl),
			("GET", ["treatment_session", var run]) => SessionReply(RunOf(u, run), RunOf(u, run).Messages, baseUrl),
			("PUT", ["treatment_session", var run, "status"]) => SetStatus(u, run, input),
			("PUT", ["treatment_session", var run, var message, "response", .. var keys]) => Respond(u, run, message, keys, json, baseUrl),
			("POST", ["treatment_session", var run, var message, "reset"]) => ResetMessage(u, run, message, baseUrl),
			("GET", ["overview"]) => Overview(u, baseUrl),
			("POST", ["overview", "dismiss"]) => Dismiss(u, input),
			("GET", ["bt", "overview"]) => CoursesOverview(u, baseUrl),
			("GET", ["archive"]) => Reply.Json(new
			{
				sessions = u.Runs.Where(r => r.Status == "finished").OrderByDescending(r => r.Finished)
					.Select(r => SessionItem(SessionById(r.Session)!, false, r, null, baseUrl)),
				videos = content.Videos.Select(v => Media(v, baseUrl)),
			}),
			("GET", ["schedule"]) => Reply.Json(new
			{
				schedule_items = u.Schedule.OrderBy(i => i.DateScheduled).Select(i => new
					{ id = i.Id, item_type = i.ItemType, completed = Completed(u, i), remind = i.Remind, title = i.Title, text = i.Text, date_scheduled = i.DateScheduled }),
			}),
			("GET", ["profile"]) => Profile(u),
			("GET", ["stimulation", "init", _]) => InitStimulation(input, baseUrl),
			("PUT", ["events"]) => PutEvents(u, json),
			("GET", ["next_stimulation"]) => Reply.Json(new
			{
				earliest_stimulation = Earliest(u),
				scheduled_stimulation = u.ScheduledStimulation,
				wizard_type = CompletedDays(u).Count >= 3 ? "short" : "default",
			}),
			("PUT", ["next_stimulation"]) => PutNextStimulation(u, input),
			("GET", ["stimulation-schedule", "v2"]) => StimulationSchedule(u),
			("POST", ["reset-stimulation"]) => ResetStimulation(u),
			("GET", ["firmware", "recovery"]) => Reply.Json(new { firmware_update = FirmwareJson(content.Firmware.First(f => f.Recovery), baseUrl) }),
			("POST", ["form", "madrs"]) => Madrs(u, input),
			("POST", ["form", "phq9"]) => Phq9(u, input),
			("POST", ["form", "promoter_score"]) => PromoterScore(u, input),
			("POST", ["license", "register_owner"]) => RegisterLicenceOwner(u, input),
			("POST", ["license", "resend_activation_code"]) => ResendActivationCode(input),
			("GET", ["license", "main"]) => Reply.Json(new
				{ license = new { key = (string?)null, plan = (object?)null }, seats = new { members = Array.Empty<object>(), num_available = 0 } }),
			("POST", ["license", "member", "invite"]) => throw MemberRefusal("invite"),
			("POST", ["license", "member", "remove"]) => throw MemberRefusal("remove"),
			("POST", ["license", "member", "invite", "respond"]) =>
				throw MemberRefusal((bool?)input["is_accepted"] == true ? "accept" : "decline"),
			("GET", ["clinic", "patient"]) => Reply.Json(new { clinic_connections = u.Clinics.Where(c => c.Status != "dismissed").Select(ClinicConnectionJson) }),
			("POST", ["clinic", "patient"]) => AnswerClinic(u, input),
			("GET", ["clinic", "clinician"]) => Reply.Json(new
				{ clinic_connections = u.Email == (string?)content.Clinician["email"] ? new[] { ClinicianJson() } : Array.Empty<JObject>() }),
			("GET", ["norneza", "user"]) => Reply.Json(new { accepted = u.NornezaAccepted }),
			("POST", ["norneza", "user"]) => SetNorneza(u, input),
			_ => throw NotFound(),
		};
	}

	#region Accounts

	static object UserJson(User u) => new
	{
		id = u.Id,
		email = u.Email,
		email_confirmed = u.EmailConfirmed,
		privacy_approved = u.PrivacyApproved,
		terms_of_use_approved = u.TermsOfUseApproved,
	};

	string NewId() => (state.NextId++).ToString();

	Reply Login(JObject input)
	{
		string email = ((string?)input["username"] ?? "").Trim().ToLowerInvariant();
		var u = state.Users.FirstOrDefault(x => x.Email == email);
		if (u == null || !CheckHash((string?)input["password"] ?? "", u.PasswordHash))
			throw new ApiError(400, "invalid-credentials", "Wrong e-mail or password.");
		string token = RandomNumberGenerator.GetHexString(40, true);
		state.Tokens[token] = u.Id;
		return Reply.Json(new { user = UserJson(u), token });
	}

	Reply Register(JObject input, string baseUrl)
	{
		string email = ((string?)input["email"] ?? "").Trim().ToLowerInvariant();
		string password = (string?)input["password"] ?? "";
		if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Invalid("email", "invalid-email");
		if (content.BlockedDomains.Contains(email.Split('@')[1]))
			throw new ApiError(403, "email-blacklisted", "This e-mail address cannot be used.");
		if (state.Users.Any(x => x.Email == email))
			throw new ApiError(409, "already-registered", "This e-mail address is already registered.");
		if (password.Length < 8) throw Invalid("password", "too-short-password");
		if (content.CommonPasswords.Contains(password.ToLowerInvariant())) throw Invalid("password", "too-common-password");

		var u = new User { Id = NewId(), Email = email, PasswordHash = Hash(password), Lang = Lang((string?)input["lang"]), Created = Now };
		if (email != (string?)content.Clinician["email"])
			u.Clinics.Add(new ClinicConnection { ClinicId = (string)content.Clinic["id"]!, DateCreated = Now });
		state.Users.Add(u);
		SendConfirmation(u, baseUrl);
		return Reply.Json(new { email });
	}

	string Link(string kind, User u, string baseUrl, string path)
	{
		string link = RandomNumberGenerator.GetHexString(32, true);
		state.Links[link] = kind + ":" + u.Id;
		return $"{baseUrl}app/{path}/{link}";
	}

	/// <summary>
	/// In this stub an e-mail is only printed to the console and never sent, so confirmation and
	/// reset links are read from that output.
	/// </summary>
	static void Mail(string to, string subject, string text) =>
		Console.WriteLine($"--- e-mail to {to}: {subject}\n{text}\n---");

	Reply SendConfirmation(User u, string baseUrl)
	{
		if (!u.EmailConfirmed)
			Mail(u.Email, "Confirm your e-mail address", "Open this link to confirm your e-mail address: " + Link("confirm", u, baseUrl, "confirm_email"));
		return Reply.Json(new { });
	}

	Reply ResetPassword(JObject input, string baseUrl)
	{
		string email = ((string?)input["email"] ?? "").Trim().ToLowerInvariant();
		if (email.Length == 0) throw Invalid("email");
		var u = state.Users.FirstOrDefault(x => x.Email == email);
		if (u != null)
			Mail(u.Email, "Reset your password", "Open this link to choose a new password: " + Link("reset", u, baseUrl, "reset_password"));
		return Reply.Json(new { });
	}

	Reply Agree(User u, JObject input)
	{
		bool privacy = (bool?)input["privacy"] == true, terms = (bool?)input["terms_of_use"] == true;
		if (!privacy && !terms) throw Invalid("privacy");
		u.PrivacyApproved |= privacy;
		u.TermsOfUseApproved |= terms;
		return Reply.Json(UserJson(u));
	}

	Reply DeleteUser(User u, JObject input)
	{
		if (!CheckHash((string?)input["password"] ?? "", u.PasswordHash))
			throw new ApiError(403, "password-mismatch", "The password is not correct.");
		if (u.Email == (string?)content.Clinician["email"])
			throw new ApiError(409, "deletion-blocked", "A clinician account cannot be deleted here.", new { block_type = "clinician" });
		state.Users.Remove(u);
		foreach (var t in state.Tokens.Where(t => t.Value == u.Id).ToList()) state.Tokens.Remove(t.Key);
		foreach (var l in state.Links.Where(l => l.Value.EndsWith(":" + u.Id)).ToList()) state.Links.Remove(l.Key);
		return Reply.Json(new { });
	}

	Reply SetFeature(User u, JObject input)
	{
		string key = (string?)input["key"] ?? throw Invalid("key");
		if (input["value"] is not JObject) throw Invalid("value");
		var feature = new JObject { ["key"] = key, ["value"] = input["value"], ["date_responded"] = input["date_responded"] ?? Now.ToString("o") };
		u.Features[key] = feature;
		return Reply.Json(feature);
	}

	Reply AppInstance(User u, JObject input)
	{
		u.AppInstances.RemoveAll(a => (string?)a["app_id"] == (string?)input["app_id"] && (string?)a["platform"] == (string?)input["platform"]);
		u.AppInstances.Add(input);
		bool old = int.TryParse((string?)input["app_version"], out int build) && build < content.LatestAppBuild;
		return Reply.Json(new { new_version_available = old, update_link = "", force_update = false });
	}

	#endregion

	#region Overview, courses

	Session? SessionById(string? id) => content.Sessions.FirstOrDefault(s => s.Id == id);

	static Run? Done(User u, Session s) => u.Runs.LastOrDefault(r => r.Session == s.Id && r.Status == "finished");

	bool Locked(User u, int course) =>
		course > 0 && content.Courses[course - 1].Sessions.Any(id => Done(u, SessionById(id)!) == null);

	/// <summary>The first unfinished session of every unlocked course.</summary>
	List<Session> UpNext(User u) => content.Courses
		.Where((c, i) => !Locked(u, i))
		.Select(c => c.Sessions.Select(id => SessionById(id)!).FirstOrDefault(s => Done(u, s) == null))
		.OfType<Session>().ToList();

	object SessionItem(Session s, bool dismissible, Run? run, DateTimeOffset? date, string baseUrl) => new
	{
		id = s.Id,
		session_key = s.Key,
		type = s.Type,
		session_type = s.Type,
		title = s.Title,
		course_icon_url_png = $"{baseUrl}static/{s.Icon}.png",
		is_dismissible = dismissible,
		always_enabled = false,
		user_session = run == null ? null : UserSessionJson(run),
		date_scheduled = date,
		meta = (object?)null,
	};

	object Item(string type, bool dismissible, object? meta = null) => new
	{
		id = type,
		session_key = (string?)null,
		type,
		session_type = "",
		title = content.Titles.GetValueOrDefault(type, ""),
		course_icon_url_png = "",
		is_dismissible = dismissible,
		always_enabled = false,
		user_session = (object?)null,
		date_scheduled = (DateTimeOffset?)null,
		meta,
	};

	static bool Dismissed(User u, string type, string? key = null) => u.Dismissed.ContainsKey($"{type}|{key}");

	Reply Overview(User u, string baseUrl)
	{
		var mandatory = content.Sessions.FirstOrDefault(s => s.Mandatory && Done(u, s) == null);
		// The next course session carries the date of the next session the user scheduled in a chat.
		var nextDate = u.Schedule.Where(i => i.ItemType == "treatment-session" && !Completed(u, i)).Select(i => (DateTimeOffset?)i.DateScheduled).Min();
		var recommended = UpNext(u).Where(s => !Dismissed(u, s.Type, s.Key))
			.Select((s, i) => SessionItem(s, true, null, i == 0 ? nextDate : null, baseUrl)).ToList();

		if (!Stimulations(u).Any() && !Dismissed(u, "intro-to-stimulation"))
			recommended.Add(Item("intro-to-stimulation", true));
		if (u.Madrs.Count == 0 || Now - u.Madrs[^1].Datetime >= TimeSpan.FromDays(7))
		{
			int order = u.Madrs.Count + 1;
			recommended.Add(Item("madrs-questionnaire", false, new { order_num = order, ask_for_promoter_score = order % 2 == 0, should_show_phq9 = order % 2 == 1 }));
		}
		int current = ActivationProgress(u);
		if (current > 0 && !Dismissed(u, "activation-progress"))
		{
			var meta = new Dictionary<string, object?>
			{
				["current"] = current,
				["total"] = 15,
				["madrs-improvement"] = u.Madrs.Count >= 2 && u.Madrs[0].TotalScore > 0
					? (u.Madrs[0].TotalScore - u.Madrs[^1].TotalScore) / (double)u.Madrs[0].TotalScore : 0,
			};
			if (u.Features.TryGetValue("activation-completed-feeling", out var feeling)) meta["feeling-response"] = feeling["value"];
			recommended.Add(Item("activation-progress", true, meta));
		}
		if (!u.PrivacyApproved) recommended.Add(Item("privacy-policy", false));

		return Reply.Json(new
		{
			mandatory_item = mandatory == null ? null : SessionItem(mandatory, false, null, null, baseUrl),
			recommended_items = recommended,
			stimulation_items = u.TermsOfUseApproved
				? new[] { Item("time-to-stimulate", false, new { stimulation_available_datetime = Earliest(u) }) } : Array.Empty<object>(),
			alert_items = ResetOffered(u) ? new[] { Item("stimulation-reset-available-alert", true) } : Array.Empty<object>(),
			shop_items = new[] { Item("shop-flow-website", false) },
			ask_to_rate_app = u.Runs.Count(r => r.Status == "finished") >= 3,
			has_clinic_invitation = u.Clinics.Any(c => c.Status == "pending"),
		});
	}

	Reply Dismiss(User u, JObject input)
	{
		string type = (string?)input["item_type"] ?? throw Invalid("item_type");
		u.Dismissed[$"{type}|{(string?)input["key"]}"] = Now;
		return Reply.Json(new { });
	}

	Reply CoursesOverview(User u, string baseUrl) => Reply.Json(new
	{
		home_has_mandatory_item = content.Sessions.Any(s => s.Mandatory && Done(u, s) == null),
		courses = content.Courses.Select((c, i) =>
		{
			var sessions = c.Sessions.Select(id => SessionById(id)!).ToList();
			return new
			{
				title = c.Title,
				summary = c.Summary,
				description = c.Description,
				card_image_url_png = $"{baseUrl}static/{c.Image}.png",
				color = c.Color,
				sessions = sessions.Select(s => SessionItem(s, false, Done(u, s), null, baseUrl)),
				locked = Locked(u, i),
				completed_index = sessions.TakeWhile(s => Done(u, s) != null).Count() - 1,
			};
		}),
		recommended_items = UpNext(u).Select(s => SessionItem(s, false, null, null, baseUrl)),
	});

	#endregion

	#region Chat sessions

	Run RunOf(User u, string id) => u.Runs.FirstOrDefault(r => r.Id == id) ?? throw NotFound();

	object UserSessionJson(Run r)
	{
		var s = SessionById(r.Session)!;
		return new { id = r.Id, status = r.Status, session = new { id = s.Id, key = s.Key, index = s.Index, title = s.Title }, date_finished = r.Finished };
	}

	static JObject? Media(JObject? media, string baseUrl)
	{
		if (media == null) return null;
		var copy = (JObject)media.DeepClone();
		copy["thumbnail_url"] = $"{baseUrl}static/{media["provider_id"]}.png";
		copy["url"] = "https://www.youtube.com/watch?v=" + media["provider_id"];
		return copy;
	}

	object MessageJson(Session s, RunMessage m, string baseUrl)
	{
		var n = s.Node(m.Node);
		return new
		{
			id = m.Id,
			text = n.Text,
			type = n.Type,
			media = Media(n.Media, baseUrl),
			response_type = n.ResponseType,
			options = n.Options?.Select(o => new { key = o.Key, text = o.Text }),
			response_options = m.Keys?.Select(k => new { key = k, text = n.Options?.FirstOrDefault(o => o.Key == k)?.Text ?? k }),
			min_num_responses = n.MinNumResponses,
			max_num_responses = n.MaxNumResponses,
			response_value = m.Value,
			activity_type = n.ActivityType,
			activity_state = n.ActivityState,
		};
	}

	Reply SessionReply(Run run, IEnumerable<RunMessage> messages, string baseUrl)
	{
		var s = SessionById(run.Session)!;
		return Reply.Json(new { user_session = UserSessionJson(run), messages = messages.Select(m => MessageJson(s, m, baseUrl)) });
	}

	/// <summary>Adds the messages from <paramref name="node"/> up to the first that needs an answer; the run is finished when none does.</summary>
	List<RunMessage> Walk(Run run, Session s, string? node)
	{
		var batch = new List<RunMessage>();
		while (node != null)
		{
			var n = s.Node(node);
			var m = new RunMessage { Id = NewId(), Node = n.Id };
			run.Messages.Add(m);
			batch.Add(m);
			if (n.NeedsResponse) return batch;
			node = s.NextOf(n, null);
		}
		run.Status = "finished";
		run.Finished = Now;
		return batch;
	}

	Reply StartSession(User u, JObject input, string baseUrl)
	{
		var s = SessionById((string?)input["session_id"]) ?? throw Invalid("session_id");
		var run = new Run { Id = NewId(), Session = s.Id, Started = Now };
		u.Runs.Add(run);
		return SessionReply(run, Walk(run, s, s.Messages[0].Id), baseUrl);
	}

	Reply SetStatus(User u, string id, JObject input)
	{
		var run = RunOf(u, id);
		string status = (string?)input["status"] ?? "";
		if (status != "stopped" && status != "running") throw Invalid("status");
		if (run.Status != "finished") run.Status = status;
		return Reply.Json(new { user_session = UserSessionJson(run) });
	}

	/// <summary>Drops the messages from index <paramref name="from"/> on, with the schedule items their answers made.</summary>
	static void Truncate(User u, Run run, int from)
	{
		foreach (var m in run.Messages.Skip(from)) u.Schedule.RemoveAll(i => i.Id == m.ScheduleItem);
		run.Messages.RemoveRange(from, run.Messages.Count - from);
	}

	Reply Respond(User u, string id, string messageId, string[] keyPath, JToken? body, string baseUrl)
	{
		var run = RunOf(u, id);
		var s = SessionById(run.Session)!;
		if (run.Status == "finished") throw new ApiError(400, "session-finished", "This session is already finished.");
		int index = run.Messages.FindIndex(m => m.Id == messageId);
		if (index < 0) throw NotFound();
		var node = s.Node(run.Messages[index].Node);
		if (!node.NeedsResponse) throw Invalid("message");

		var keys = keyPath.Length > 0 ? keyPath[0].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
		// An activity (video, headset) may answer with its result alone: that counts as its one option.
		if (keys.Count == 0 && node.IsActivity && node.Options is [var only]) keys.Add(only.Key);
		var chosen = keys.Select(k => node.Options?.FirstOrDefault(o => o.Key == k) ?? throw Invalid("options")).ToList();
		if (node.Options is { Count: > 0 })
		{
			bool wrongCount = node.ResponseType == "multiple-choice"
				? keys.Count < Math.Max(node.MinNumResponses, 1) || node.MaxNumResponses != -1 && keys.Count > node.MaxNumResponses
				: keys.Count != 1;
			if (wrongCount) throw Invalid("options");
		}
		var value = body as JObject;
		DateTimeOffset when = default;
		if (node.ResponseType == "free-text" && string.IsNullOrWhiteSpace((string?)value?["free_text"])) throw Invalid("free_text");
		if (node.ResponseType == "datetime" &&
			!DateTimeOffset.TryParse((string?)value?["datetime"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out when))
			throw Invalid("datetime");

		var message = run.Messages[index];
		Truncate(u, run, index);
		run.Messages.Add(message);
		message.Keys = keys.Count > 0 ? keys : null;
		message.Value = body is JValue { Type: JTokenType.Null } ? null : body;
		message.ScheduleItem = null;
		run.Status = "running";
		if (node.ResponseType == "datetime" && node.ActivityType.StartsWith("schedule-"))
		{
			var item = new ScheduleItem
			{
				Id = ScheduleItemId(),
				ItemType = node.ActivityType switch { "schedule-session" => "treatment-session", "schedule-task" => "physical-exercise", _ => "generic" },
				Title = node.Reminder?.Title ?? s.Title,
				Text = node.Reminder?.Text ?? "",
				DateScheduled = when.ToUniversalTime(),
				Remind = true,
				Source = run.Id,
				Created = Now,
			};
			u.Schedule.Add(item);
			message.ScheduleItem = item.Id;
		}
		var batch = Walk(run, s, s.NextOf(node, chosen.Count == 1 ? chosen[0] : null));
		return Reply.Json(new { messages = batch.Select(m => MessageJson(s, m, baseUrl)) });
	}

	Reply ResetMessage(User u, string id, string messageId, string baseUrl)
	{
		var run = RunOf(u, id);
		int index = run.Messages.FindIndex(m => m.Id == messageId);
		if (index < 0) throw NotFound();
		var message = run.Messages[index];
		Truncate(u, run, index);
		run.Messages.Add(message);
		message.Keys = null;
		message.Value = null;
		message.ScheduleItem = null;
		run.Status = "running";
		run.Finished = null;
		return Reply.Json(new { message = MessageJson(SessionById(run.Session)!, message, baseUrl) });
	}

	/// <summary>The app uses the first 4 bytes of an id as the reminder's notification id, so the digits that change come first.</summary>
	string ScheduleItemId() => new((state.NextId++).ToString("D4").Reverse().ToArray());

	#endregion
}
