using Flow.Maui.Localization;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.Licensing;

/// <summary>A member's entry as a popup: its title (ManageMemberDialogViewModel.Title), its page and a Back button that closes it.</summary>
public class ManageMemberDialog : ContentView
{
    public ManageMemberDialog(ILocalize localize, BaseSubPage page)
    {
        var title = new Label { Style = (Style)Application.Current!.Resources["TextLabelBlackBold"] };
        title.SetBinding(Label.TextProperty, nameof(ManageMemberDialogViewModel.Title));
        var back = new Button { Text = Lang.Dialogues_Back };
        back.Clicked += async (_, _) => await Navigation.PopModalAsync();
        Content = new VerticalStackLayout { Padding = 20, Spacing = 15, Children = { title, page, back } };
    }
}
