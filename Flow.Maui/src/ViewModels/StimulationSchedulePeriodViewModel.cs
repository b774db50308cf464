/*
 * Builds localized summary text for a schedule period by filling language-resource templates with
 * the period model's intensive and maintenance session counts.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels
{
	public class StimulationSchedulePeriodViewModel : BaseStimulationScheduleViewModel
	{
		private readonly StimulationSchedulePeriodModel model;

		/// <summary>
		/// Template placeholder 0 gets the weekly intensive maximum and placeholder 1 gets the
		/// number of intensive weeks.
		/// </summary>
		public string ActivationText => string.Format(Lang.StimulationSchedule_ActivationText, model.MaxNumIntensivePerWeek, model.NumIntensiveWeeks);

		public string StrengtheningText => string.Format(Lang.StimulationSchedule_StrengtheningText, model.MaxNumMaintenancePerWeek);

		public StimulationSchedulePeriodViewModel(StimulationSchedulePeriodModel model)
		{
			this.model = model;
		}
	}
}
