/*
 * Distinguishes the privacy agreement from the terms of use.
 */
namespace Flow.Maui.Managers;

public enum AgreementType
{
    Privacy,
    TermsOfUse
}
