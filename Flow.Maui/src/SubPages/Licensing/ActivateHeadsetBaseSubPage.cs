/*
 * Holds overridable state for a sub-page that reports a resent activation code.
 */
namespace Flow.Maui.SubPages.Licensing
{
    public class ActivateHeadsetBaseSubPage : BaseSubPage
    {
        /// <summary>
        /// Starts false and starts empty below.
        /// </summary>
        public virtual bool ShowActivationCodeResentInfo { get; set; } = false;
        public virtual string ActivationCodeResentToEmail { get; set; } = "";
    }
}
