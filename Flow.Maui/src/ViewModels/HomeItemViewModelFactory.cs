/*
 * Picks the view model for a home-screen item from the item's Type string, so callers get a
 * BaseItemViewModel without knowing the concrete class.
 */
using Flow.Maui.Models;
namespace Flow.Maui.ViewModels;


public static class HomeItemViewModelFactory
{
    public static BaseItemViewModel CreateViewModel(ItemModel model)
    {
        // Keys match exactly and case-sensitively. Any unlisted Type, including null, falls
        // through to the generic ItemViewModel. "find-clinician-support" and
        // "find-clinician-personalized_schedule" both map to FindAClinicianItemViewModel.
        return model.Type switch
        {
            "privacy-policy" => new PrivacyPolicyItemViewModel(model),
            "find-clinician-support" => new FindAClinicianItemViewModel(model),
            "long-term-use" => new LongTermUsageItemViewModel(model),
            "activation-progress" => new ActivationProgressViewModel(model),
            "shop-flow-website" => new ShopHeadsetItemViewModel(model),
            "shop-flow-website-pads" => new ShopPadsItemViewModel(model),
            "find-clinician-personalized_schedule" => new FindAClinicianItemViewModel(model),
            "time-to-stimulate" => new StimulationItemViewModel(model),
            "madrs-questionnaire" => new MadrsItemViewModel(model),
            "intro-to-stimulation" => new StimulationIntroItemViewModel(model),
            "subscription-payment-failed" => new PaymentFailedItemViewModel(model),
            "invite-norneza" => new NornezaItemViewModel(model),
            "adherence-alert" => new AdherenceAlertItemViewModel(model),
            _ => new ItemViewModel(model),
        };
    }
}
