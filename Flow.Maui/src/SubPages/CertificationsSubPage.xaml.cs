/*
 * Certifications screen that shows a fixed basic identifier and the full identifier from AppUdi,
 * with native and toolbar back navigation enabled.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;

namespace Flow.Maui.SubPages;

public partial class CertificationsSubPage : BaseSubPage
{
    public CertificationsSubPage()
    {
        this.InitializeComponent();

        Title = Lang.CertificationsPage_title;

        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;

        BasicUdi.Text = "731458FL-APPYU";
        FullUdi.Text = AppUdi.GetFullUdi();

    }
}
