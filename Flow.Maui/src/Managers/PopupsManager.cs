/*
 * Queues popup types and raises NewPopup for the head of the queue. It does this only after both
 * alert items and clinic invitations have been checked and no popup is presenting.
 * CheckForAlertItems and the clinic-connection callback add entries, and ClinicModel and
 * OwnerEmail keep the data those popups need. The UI reports showing and closing through
 * IsPopupPresenting; closing removes that type and starts the next popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.Managers
{
    public class PopupsManager
    {

		private readonly UserManager userManager;

		/// <summary>
		/// Holds the first pending clinic connection found by OnClinicsLoaded.
		/// </summary>
		public ClinicConnectionModel ClinicModel { get; set; } = null;
		public string OwnerEmail { get; set; } = null;
		public bool IsPresenting { get; set; } = false;

		public delegate void NewPopupEventHandler(PopupType popUpType);

		public event NewPopupEventHandler NewPopup;
		private readonly ResponseCacher<PatientClinicConnectionsResponseModel> clinicConnectionCacher;
		/// <summary>
		/// Holds each type at most once; NewPopup never removes the head, only a closing report
		/// does.
		/// </summary>
		private List<PopupType> popUpQueue = new();

		/// <summary>
		/// Together with hasCheckedClinicInvitation, this blocks all popups until both checks have
		/// run.
		/// </summary>
		private bool hasCheckedAlertItems = false;
		private bool hasCheckedClinicInvitation = false;

		/// <summary>
		/// In seconds, used as the wait before NewPopup is raised.
		/// </summary>
		private const float showDialogDelay = 0.5f;

		public PopupsManager(AppManager appManager, UserManager userManager)
		{
			this.userManager = userManager;
			this.clinicConnectionCacher = userManager.PatientClinicConnectionsResponseCacher;

			appManager.AppUpdated += AppManager_AppUpdated;
		}

		/// <summary>
		/// Callers must report false when a popup closes, or the queue stays blocked on
		/// IsPresenting.
		/// </summary>
		public void IsPopupPresenting(bool isPresenting, PopupType popUpType)
		{
			this.IsPresenting = isPresenting;

			if (!isPresenting)
			{
				if (popUpQueue.Contains(popUpType))
				{
					popUpQueue.Remove(popUpType);
				}
				ShowNextPopup();
			}
		}

		public void CheckForAlertItems(IList<ItemModel> alertItems)
		{
			this.hasCheckedAlertItems = true;

			// The check counts as done even for null, so clinic popups can still show.
			if (alertItems == null) return;

			// Only the first item of each type is used.
			var postTreatmentItem = alertItems.Where(item => item.Type == "stimulation-reset-available-alert").FirstOrDefault();
			var licenseMemberInvitationItem = alertItems.Where(item => item.Type == "license-member-invitation").FirstOrDefault();

			if (postTreatmentItem != null)
			{
				this.AddPopupToQueue(PopupType.StimulationResetAvailable);
			}

			if (licenseMemberInvitationItem != null)
			{
				// This may be null when the item has no Meta.
				this.OwnerEmail = licenseMemberInvitationItem?.Meta?.LicenseInvitationOwnerEmail;
				this.AddPopupToQueue(PopupType.HeadsetAccountInvitation);
			}
		}

		public async Task CheckForClinicInvitations()
		{
			this.hasCheckedClinicInvitation = true;
			await clinicConnectionCacher.LoadResponse(OnClinicsLoaded);
		}

		/// <summary>
		/// With no pending connection it still calls ShowNextPopup, so alert popups held back by
		/// the clinic gate can appear.
		/// </summary>
		private void OnClinicsLoaded(PatientClinicConnectionsResponseModel responseModel, bool? isUpdated)
		{
			var pendingConnection = responseModel.ClinicConnections?.FirstOrDefault(x => x.Status == "pending");
			if (pendingConnection == null)
			{
				ShowNextPopup();
				return;
			}
			ClinicModel = pendingConnection;
			AddPopupToQueue(PopupType.ClinicInvitation);
		}


		private void AppManager_AppUpdated(string newVersion, string newHumanReadableVersion)
		{
		}

		private void AddPopupToQueue(PopupType popUpType)
		{
			if (!popUpQueue.Contains(popUpType))
			{
				// Queue the most time-sensitive popups first,
				// otherwise just append it to the end.
				switch (popUpType)
				{
					// ClinicInvitation, HeadsetAccountInvitation and WhatsNew go to the front. For
					// example, [StimulationResetAvailable] plus HeadsetAccountInvitation gives
					// [HeadsetAccountInvitation, StimulationResetAvailable], and a later
					// front-type goes before earlier ones.
					case PopupType.ClinicInvitation:
						popUpQueue.Insert(0, popUpType);
						break;
					case PopupType.HeadsetAccountInvitation:
						popUpQueue.Insert(0, popUpType);
						break;
					case PopupType.WhatsNew:
						popUpQueue.Insert(0, popUpType);
						break;
					default:
						popUpQueue.Add(popUpType); // Lowest priority
						break;
				}
			}
			// Runs even for a duplicate, so the gates are rechecked on every call.
			ShowNextPopup();
		}

		/// <summary>
		/// The conditions are checked before the 0.5 s delay, but the head is read after it, so
		/// changes made during the wait decide which popup is raised.
		/// </summary>
		private async void ShowNextPopup()
		{
			if (this.IsPresenting == false &&
				this.hasCheckedAlertItems == true &&
				this.hasCheckedClinicInvitation == true &&
				popUpQueue.Count() > 0)
			{
				await Task.Delay(TimeSpan.FromSeconds(showDialogDelay));
				this.NewPopup?.Invoke(popUpQueue.FirstOrDefault());
			}
		}
	}
}
