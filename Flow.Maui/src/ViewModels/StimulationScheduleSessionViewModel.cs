/*
 * Turns one schedule session, which may be null, into the values a session cell displays. The
 * constructor chooses the background color, icon and icon size once, based on the session's status
 * string. The command it exposes starts stimulation only for a session waiting today. A null model
 * hides the cell and leaves the default values in place.
 */
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.ViewModels
{
	public class StimulationScheduleSessionViewModel
	{
		private readonly StimulationScheduleSessionModel? model;

		public Color BackgroundColor { get; private set; } = Colors.White;
		public string IconUrl { get; private set; } = "";
		public int IconSize { get; private set; } = 0;

		public bool IsVisible => model != null;

		public StimulationScheduleSessionViewModel(StimulationScheduleSessionModel? model)
		{
			this.model = model;
			StartStimulationCommand = new Command(OnStartStimulationCommand);
			// This call must come after the model is assigned. The values are computed only here,
			// so a later change to the model's status does not update them.
			SetupFields();
		}

		public System.Windows.Input.ICommand StartStimulationCommand { get; }

		// Private methods

		private void SetupFields()
		{
			if (model == null) return;

			// Any status not listed below keeps a white background, an empty icon and a size of 0.
			switch (model.Status)
			{
				case "completed":
					BackgroundColor = ResourceUtils.LoadColor("FlowGreenDarkColor");
					IconUrl = "stimulation_schedule_done_icon.png";
					IconSize = 15;
					break;
				case "missed":
					BackgroundColor = ResourceUtils.LoadColor("DefaultBackgroundColorDark");
					IconUrl = "stimulation_schedule_missed_icon.png";
					IconSize = 15;
					break;
				case "waiting":
					BackgroundColor = ResourceUtils.LoadColor("PaleTealColor");
					IconUrl = "padlock.png";
					IconSize = 20;
					break;
				case "waiting-today":
					BackgroundColor = ResourceUtils.LoadColor("FlowBlueLightColor");
					IconUrl = "play_rounded_white.png";
					IconSize = 20;
					break;
			}
		}

		private void OnStartStimulationCommand()
		{
			// A tap does nothing unless the session is waiting today and the headset is not
			// already stimulating, so it cannot start a second run.
			bool isSessionActive = model != null && model.Status == "waiting-today" && !App.AppManager.Headset.IsStimulating;

			if (isSessionActive)
			{
				App.AppManager.NotifyStimulationButtonClicked();
			}
		}
	}
}
