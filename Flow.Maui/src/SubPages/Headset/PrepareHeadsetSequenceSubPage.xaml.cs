using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Pages;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.LocalNotification;
#if ANDROID
using Android;
using Android.Content.Res;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommunityToolkit.Maui.Core.Platform;
#endif

namespace Flow.Maui.SubPages.Headset
{
    public partial class PrepareHeadsetSequenceSubPage : HeadsetChatActivitySubPage
    {
        enum CarouselSteps
        {
            FixHair,
            WashForehead,
            CheckBattery,
            PrepareElectrodes,
            AttachElectrodes,
            PutOnHeadset,
            AdjustPosition,
            CameraPositioning
        }

        private static readonly List<PrepareHeadsetVideoViewModel> CarouselItems =
        [
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.FixHair_title,
                Text = Lang.FixHair_description,
                Video = MediaSource.FromResource("Videos/fix_hair.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.WashForehead_title,
                Text = Lang.WashForehead_description,
                Video = MediaSource.FromResource("Videos/clean.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.CheckBattery_title,
                Text = Lang.CheckBattery_description_1 + Environment.NewLine + Environment.NewLine + Lang.CheckBattery_description_2,
                Video = MediaSource.FromResource("Videos/turn_on.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.PrepareElectrodes_title,
                Text = Lang.PrepareElectrodes_description_1 + Environment.NewLine + Environment.NewLine +
                       Lang.PrepareElectrodes_description_2,
                Video = MediaSource.FromResource("Videos/prepare_pads.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.AttachElectrodes_title,
                Text = Lang.AttachElectrodes_description_1 + Environment.NewLine + Environment.NewLine +
                       Lang.AttachElectrodes_description_2,
                Video = MediaSource.FromResource("Videos/mount_pads.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption =  Lang.PutOnHeadset_title,
                Text = Lang.PutOnHeadset_description_1 + Environment.NewLine + Environment.NewLine +
                       Lang.PutOnHeadset_description_2,
                Video = MediaSource.FromResource("Videos/put_on_headset.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption =  Lang.AdjustPosition_title,
                Text = Lang.AdjustPosition_description_1,
                Video = MediaSource.FromResource("Videos/view_in_camera_no_ar.mp4")
            },
            new PrepareHeadsetVideoViewModel
            {
                Caption = Lang.CameraPositioning_title,
                Text = Lang.CameraPositioning_description_no_ar,
                CameraAssistedHeadsetPositioning = true
            }
        ];

        private int pageIndex;
        private bool areButtonsEnabled = false;
        private bool hasShownFirmwareUpdatePage = false;

        public PrepareHeadsetSequenceSubPage(int pageIndex = 0)
        {
            InitializeComponent();

            this.pageIndex = pageIndex;
            UseBottomSafeAreaiOS = true;
            ShowToolbarStimulationButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;

            VideoItemView.BindingContext = CarouselItems[this.pageIndex];

            this.Title = Lang.PrepareHeadset_Title;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            UpdateNextButtonState();


            if (pageIndex == 0)
            {
                await HandleStimulationNotificationPermissions();
            }
            else if (pageIndex >= (int)CarouselSteps.PrepareElectrodes && pageIndex != (int)CarouselSteps.AttachElectrodes)
            {
                await StartWaitingForElectrodes();
            }
            else if (pageIndex == (int)CarouselSteps.AttachElectrodes)
            {
                // If electrodes are not detected (but connection works), we might still be in appearing state from electrode placing
                if (!Headset.AreElectrodesDetected())
                {
                    var errorCode = await Headset.ReadErrorCode();
                    if (
                        errorCode == HeadsetErrorCode.ElectrodeDetectionPadUserClosed)
                    {
                        await App.Current.MainPage.DisplayAlert(Lang.ElectrodeDetection_RemoveHeadset_title,
                            Lang.ElectrodeDetection_RemoveHeadset_text, Lang.Alert_close);
                    }
                }
                await StartWaitingForElectrodes();
            }

            else if (pageIndex == (int)CarouselSteps.CheckBattery)
            {
                await HandleAndroidLocationPermissions();
            }

            Headset.InitAdapter();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            VideoItemView.StopVideo();
            HideCarouselWhenNotVisible();
        }

        public override void OnRemoved()
        {
            pageIndex = 0;
            VideoItemView.OnRemoved();
        }

        public override async void OnAppeared()
        {
            base.OnAppeared();
            UpdateNextButtonState();
            areButtonsEnabled = true;
            if (!VideoItemView.IsVisible)
            {
                VideoItemView.IsVisible = true;
                base.SizeAllocated(Width, Height);
                await Task.Delay(100);
            }
            await VideoItemView.PlayVideo();
            if (hasShownFirmwareUpdatePage && Headset.IsConnected)
            {
                hasShownFirmwareUpdatePage = false;
                await ShowNextPage();
            }
        }

        private async Task HideCarouselWhenNotVisible()
        {
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            if (!areButtonsEnabled)
                return;

            areButtonsEnabled = false;

            CarouselSteps currentStep = (CarouselSteps)pageIndex;

            switch (currentStep)
            {
                case CarouselSteps.CheckBattery:
                    if (!Headset.IsConnected && Headset.IsInDfuMode)
                    {
                        AttemptRecoverHeadset();
                        areButtonsEnabled = true;
                        return;
                    }

                    NextButton.IsEnabled = false;
                    await ConnectHeadset();
                    break;

                case CarouselSteps.CameraPositioning:
                    var subView = new TingleChatActivitySubPage()
                    {
                        OnlyTingle = OnlyTingle,
                        StimulationSession = StimulationSession,
                    };
                    await PresentActivitySubPage(subView);
                    areButtonsEnabled = true;
                    break;

                default:
                    await ShowNextPage();
                    break;
            }
        }

        private async Task ShowNextPage()
        {
            var nextPage = new PrepareHeadsetSequenceSubPage(pageIndex + 1)
                { StimulationSession = StimulationSession, OnlyTingle = OnlyTingle };
            await PresentActivitySubPage(nextPage);
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            if (!areButtonsEnabled)
                return;

            areButtonsEnabled = false;
            await Dismiss(SubPageTransition.SlideHorizontal);
        }

        private async Task ConnectHeadset()
        {
            if (ParentContainer == null)
                return;

            using var connectionHelper = new HeadsetConnectionHelper(ParentContainer);

            // Show connection page only if not connected
            var connectionPage = new HeadsetConnectionPage();
            if (!Headset.IsConnected)
            {
                connectionPage.Dismissed += async () => { await connectionHelper.CancelConnection(); };
                await Navigation.PushModalAsync(connectionPage);
            }

            connectionHelper.ConnectionStateChanged += (state, message) =>
            {
                if (state != HeadsetConnectionHelper.HeadsetConnectionState.ScanningError &&
                    state != HeadsetConnectionHelper.HeadsetConnectionState.ScanningTimeoutNoDevice)
                    connectionPage.ShowProgressWithoutCancel(message);
                else
                    connectionPage.ShowProgressWithCancel(message);
            };

            bool connectionSucceeded = await connectionHelper.ConnectAndInitHeadset();

            if (connectionHelper.WasLicenseActivatedNow)
            {
                connectionPage.ShowProgressWithoutCancel(Lang.ConnectHeadset_VerifyingActivationCode);
                await Task.Delay(2000);
                connectionPage.ShowDone(Lang.ConnectHeadset_Done);
                await Task.Delay(2000);
            }

            await connectionPage.Dismiss();
            NextButton.IsEnabled = true;

            hasShownFirmwareUpdatePage = connectionHelper.WasFirmwareUpdatePageShown;
            if (connectionSucceeded && !connectionHelper.WasFirmwareUpdatePageShown)
            {
                await ShowNextPage();
                return;
            }

            areButtonsEnabled = true;

            if (connectionHelper.IsUnexpectedError && ParentContainer != null)
            {
                await ParentContainer.DismissPageTypes(
                    new[] { typeof(PrepareHeadsetSequenceSubPage) },
                    SubPageTransition.SlideHorizontal
                );
            }
        }

        private async Task StartWaitingForElectrodes()
        {
            if (Headset.IsConnected)
            {
                // Headset was already prepared for electrode test (e.g. navigating back from electrode detection, stimulation session, or impedance view)
                await EnterWaitForElectrodes();
            }
            else
            {
                await RespondWithHeadsetError(HeadsetErrorCode.Disconnected);
            }
        }

        private void UpdateNextButtonState()
        {
            CarouselSteps currentStep = (CarouselSteps)pageIndex;
            NextButton.Text = currentStep == CarouselSteps.CheckBattery && !Headset.IsConnected
                ? Lang.ConnectionFlow_NextButton_connect
                : Lang.ConnectionFlow_NextButton_default;

            if (currentStep > CarouselSteps.AttachElectrodes)
            {
                NextButton.IsEnabled = Headset.IsRampUpAllowed();
            }
            else if (currentStep == CarouselSteps.AttachElectrodes)
            {
                NextButton.IsEnabled = Headset.AreElectrodesDetected();
            }
            else
            {
                NextButton.IsEnabled = true;
            }
        }

        protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            UpdateNextButtonState();

            if (!Headset.IsConnected)
                return;

            if (pageIndex >= (int)CarouselSteps.PrepareElectrodes)
            {
                switch (status)
                {
                    case HeadsetStimulationStatus.Idle:
                        await EnterWaitForElectrodes();
                        break;
                    case HeadsetStimulationStatus.ElectrodesDetected:
                        await EnterWaitForUser();
                        break;
                    case HeadsetStimulationStatus.Fault:
                        await RespondWithHeadsetError(Headset.LastError);
                        break;
                }
            }
        }
    }
}
