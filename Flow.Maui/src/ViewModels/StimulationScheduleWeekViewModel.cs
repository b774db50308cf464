/*
 * Shows one week of the schedule: a one-based week label, a seven-day date range from the local
 * week start, the week's sessions, and a heading style that is bold only for the current week.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.ViewModels
{
	public class StimulationScheduleWeekViewModel : BaseStimulationScheduleViewModel
	{
		private readonly StimulationScheduleWeekModel model;

		/// <summary>
		/// WeekIndex is zero-based, so index 0 is shown as week 1.
		/// </summary>
		public string WeekNumber => string.Format(Lang.StimulationSchedule_Week, model.WeekIndex + 1);
		/// <summary>
		/// Adding six days to the start gives the last day of a seven-day week. If there is no
		/// start date, the result is an empty string.
		/// </summary>
		public string WeekStartAndEndDay => model.LocalWeekStartDate.HasValue ? FormatDate(model.LocalWeekStartDate) + " - " + FormatDate(model.LocalWeekStartDate?.AddDays(6)) : "";
		public IList<StimulationScheduleSessionModel> Sessions => model.Sessions;
		public bool IsCurrentWeek { get; }
		public Style WeekNumberStyle => IsCurrentWeek ? (Style)Application.Current.Resources["BoldBrandonHeading"] : (Style)Application.Current.Resources["BrandonHeading"];

		public StimulationScheduleWeekViewModel(StimulationScheduleWeekModel model, bool isCurrentWeek)
		{
			this.model = model;
			IsCurrentWeek = isCurrentWeek;
		}

		private string FormatDate(DateTimeOffset? dateTime)
		{
			// Formats the date as an abbreviated month and a two-digit day in the current UI
			// culture. A null input returns an empty string.
			return dateTime?.Date.ToString("MMM dd", LangUtils.GetCurrentUiCulture()).FirstCharToUpper() ?? "";
		}
	}
}
