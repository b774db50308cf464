/*
 * Loads the schedule through a ResponseCacher that calls GetSchedule, and raises ScheduleUpdated
 * whenever a load does not report "unchanged". Saving the next stimulation sends it to the API and
 * then reloads the cache, and that reload can raise ScheduleUpdated.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;

namespace Flow.Maui.Managers
{
	public class ScheduleManager
	{
		public delegate void ScheduleUpdatedEventHandler(ScheduleResponseModel schedule);

		public event ScheduleUpdatedEventHandler ScheduleUpdated;
		public ResponseCacher<ScheduleResponseModel> Cacher { get; private set; }

		private MainApiClient mainApiClient;
		private string language;

		private const string CacheKeySuffix = "schedule";

		public ScheduleManager(AppManager appManager, MainApiClient mainApiClient, UserManager userManager, string language)
		{
			this.mainApiClient = mainApiClient;
			this.language = language;

			Cacher = new ResponseCacher<ScheduleResponseModel>(userManager, appManager, CacheKeySuffix, async () => await mainApiClient.GetSchedule());

			Cacher.ResponseLoaded += Cacher_ResponseLoaded;
		}

		/// <summary>
		/// A null isUpdated raises the event just as true does; only false suppresses it.
		/// </summary>
		private void Cacher_ResponseLoaded(ScheduleResponseModel response, bool? isUpdated)
		{
			if (isUpdated == false)
				return;

			ScheduleUpdated?.Invoke(response);
		}

		/// <summary>
		/// Returns true only when both the put and the reload succeed; any exception is written to
		/// the console and gives false, even if the put itself succeeded.
		/// </summary>
		public async Task<bool> SaveNextStimulationScheduleItem(DateTimeOffset datetime, bool remind)
		{
			try
			{
				// Sends the language given to the constructor and the device's local time zone id.
				await this.mainApiClient.PutNextStimulation(datetime, language, TimeZoneInfo.Local.Id, remind);
				await this.Cacher.LoadResponse();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return false;
			}

			return true;
		}
	}
}
