/*
 * Reports app install, update, open, background and crash events to the SegmentManager, using MAUI
 * Preferences to remember the last started version. OnApplicationOpened decides whether this is an
 * install or an update from the stored values before overwriting them, so the checks must stay
 * ahead of the Set calls. The constructor attaches the crash handler to the current AppDomain.
 */
using Microsoft.Maui.Storage;
using System;

namespace Flow.Maui.Managers
{
    public class LifecycleTrackingManager
    {
        /// <summary>
        /// This key differs from the one AppManager uses, so each class keeps its own record of the
        /// last version.
        /// </summary>
        private const string LAST_STARTED_VERSION = "LastStartedVersion";
        private const string LAST_STARTED_HUMAN_READABLE_VERSION = "LastStartedHumanReadableVersion";
        private readonly SegmentManager trackingManager;

        public LifecycleTrackingManager(SegmentManager trackingManager)
        {
            this.trackingManager = trackingManager;

            AppDomain.CurrentDomain.UnhandledException += CrashHandler;
        }

        public void OnApplicationOpened(string platform, string appId, string currentVersion, string currentHumanReadableVersion, bool fromBackground)
        {
            if ( IsNewInstall() ) {
                trackingManager.TrackAppInstalled(currentVersion, currentHumanReadableVersion );
            }

            // On a first open IsNewInstall is true and IsUpdated is false, so only the install is
            // tracked. For example, a stored "41" and a current "42" track an update from 41 to
            // 42.
            if ( IsUpdated(currentVersion) ) {
                // Reads the old values here, before the Set calls below replace them.
                trackingManager.TrackAppUpdated(Preferences.Get(LAST_STARTED_VERSION, ""), Preferences.Get(LAST_STARTED_HUMAN_READABLE_VERSION, ""), currentVersion, currentHumanReadableVersion);
            }

            trackingManager.TrackAppOpened(platform, appId, currentVersion, currentHumanReadableVersion, fromBackground);

            Preferences.Set(LAST_STARTED_VERSION, currentVersion);
            Preferences.Set(LAST_STARTED_HUMAN_READABLE_VERSION, currentHumanReadableVersion);
        }

        public void OnApplicationBackgrounded()
        {
            trackingManager.TrackAppBackgrounded();
        }

        private void CrashHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception; in that case the message and the stack
            // trace are sent as null.
            Exception? exception = args.ExceptionObject as Exception;
            if ( exception != null ) {
                trackingManager.TrackAppCrashed(args.IsTerminating, exception.Message, exception.StackTrace);
            }
            else {
                trackingManager.TrackAppCrashed(args.IsTerminating, null, null);   
            }
        }

        private bool IsNewInstall()
        {
            return !Preferences.ContainsKey(LAST_STARTED_VERSION);
        }   

        private bool IsUpdated(string currentVersion)
        {
            if ( !Preferences.ContainsKey(LAST_STARTED_VERSION) ) {
                return false;
            }

            string lastVersion = Preferences.Get(LAST_STARTED_VERSION, "0");
            // Both values must parse as integers, or Int32.Parse throws FormatException. An equal
            // or lower current version is not counted as an update.
            return Int32.Parse(currentVersion) > Int32.Parse(lastVersion);
        }
    }
}
