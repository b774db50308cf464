/*
 * Turns one seat member of a plan into a list row with a title, a status description and an icon,
 * plus a menu whose choices raise ResendInvite or RemoveMember. Rows come from AttemptCreate,
 * which sets the private member record after the constructor has wired both commands. The menu
 * offers different options depending on whether the invite is pending and whether the member is
 * the caller. The chosen option is matched back against the localized strings, and the actual
 * resend or removal is left to event subscribers.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using System.Windows.Input;

namespace Flow.Maui.ViewModels
{
    public class LicenseMemberViewModel
    {
        public delegate void ResendInviteEventHandler(SeatMemberModel member);
        public delegate void RemoveMemberEventHandler(SeatMemberModel member);
        public event ResendInviteEventHandler ResendInvite;
        public event RemoveMemberEventHandler RemoveMember;
        public event Action ItemTapped;
        
        SeatMemberModel memberModel;

        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public ImageSource Icon { get; set; } = "";
        public bool IsMenuButtonVisible { get; set; } = false;
        public bool IsDividerVisible { get; set; } = true;

        public ICommand ShowMenuCommand { get; set; }
        public ICommand ItemTappedCommand { get; set; }

        public static LicenseMemberViewModel AttemptCreate(SeatMemberModel memberModel)
        {
            // Any status other than active or pending returns null, so callers must skip null
            // results.
            if (memberModel.Status != "active" &&
                memberModel.Status != "pending") return null;
            LicenseMemberViewModel view = new LicenseMemberViewModel()
            {
                memberModel = memberModel
            };
            if (memberModel.IsCaller)
            {
                // The caller's own row passes the email into the localized "you" template. Other
                // rows show the raw email, or an empty string when it is null.
                view.Title = string.Format(Lang.HeadsetAccountPage_PlanMemberYou, memberModel.Email);
            }
            else
            {
                view.Title = memberModel.Email ?? "";
            }

            // Owners get the owner label whatever their status. Everyone else is described by
            // status.
            if (memberModel.Type == "owner")
            {
                view.Description = Lang.HeadsetAccountPage_PlanOwner;
            }
            else
            {
                view.Description = memberModel.Status switch
                {
                    "active" => Lang.HeadsetAccountPage_PlanMember,
                    "pending" => Lang.HeadsetAccountPage_PendingInvitation,
                    _ => "",
                };
            }

            view.Icon = memberModel.Status switch
            {
                "active" => "circle_with_checkmark.png",
                "pending" => "circle_with_spinner.png",
                _ => "",
            };

            // Only the "member" type gets a menu. ShowMenuCommand's can-execute check reads this
            // flag.
            view.IsMenuButtonVisible = memberModel.Type == "member";

            return view;
        }

        public LicenseMemberViewModel()
        {
            ShowMenuCommand = new Command(() => OnShowMenuCommand(), () => IsMenuButtonVisible);
            ItemTappedCommand = new Command(OnItemTappedCommand, () => true);
        }

        async Task OnShowMenuCommand()
        {
            // Without a main page there is nowhere to show the action sheet, so the tap does
            // nothing.
            if (MainPage.Instance == null) return;

            string[] options;
            // A pending invite can be resent or removed. An active caller can only remove
            // themself, and any other active member can only be removed.
            if (memberModel?.Status == "pending")
            {
                options = new string[] {
                    Lang.HeadsetAccountPage_ResendInviteMenuItem,
                    Lang.HeadsetAccountPage_RemoveMemberMenuItem,
                };
            }
            else if (memberModel?.IsCaller ?? false)
            {
                options = new string[] {
                    Lang.HeadsetAccountPage_RemoveMyselfMenuItem,
                };
            }
            else
            {
                options = new string[] {
                    Lang.HeadsetAccountPage_RemoveMemberMenuItem,
                };
            }

            // Cancelling or dismissing returns text that matches no option below, so no event is
            // raised.
            string response = await MainPage.Instance.DisplayActionSheet(Lang.HeadsetAccountPage_ManageMemberTitle,
                Lang.HeadsetAccountPage_CancelMenuItem,
                null,
                options);

            // The response is compared to the localized texts, so these menu strings must stay
            // distinct in every language.
            if (response == Lang.HeadsetAccountPage_ResendInviteMenuItem && memberModel != null)
            {
                ResendInvite?.Invoke(memberModel);
            }
            else if ((response == Lang.HeadsetAccountPage_RemoveMemberMenuItem || response == Lang.HeadsetAccountPage_RemoveMyselfMenuItem) && memberModel != null)
            {
                // Both remove options raise the same event; subscribers can tell self-removal
                // apart through member.IsCaller.
                RemoveMember?.Invoke(memberModel);
            }
        }

        void OnItemTappedCommand()
        {
            ItemTapped?.Invoke();
        }
    }
}
