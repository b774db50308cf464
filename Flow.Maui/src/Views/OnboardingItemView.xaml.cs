/*
 * Shows one onboarding item and fills its bullet list when bound to an onboarding view model.
 */
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views;

public partial class OnboardingItemView : ContentView
{
    public OnboardingItemView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Any other binding context, null included, leaves the previous bullets in place.
        if (BindingContext is OnboardingItemViewModel viewModel)
        {
            BulletPointsList.SetElements(viewModel.BulletPoints);
        }
    }
}
