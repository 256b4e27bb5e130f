/*
 * A thin wrapper over App Center that turns it on or off, sends handled exceptions with an
 * optional message and sends named usage events, swallowing any failure of the SDK.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace ElreRo.Common
{
    /// <summary>
    /// Reports errors and usage events. Called from catch blocks, so it never throws.
    /// </summary>
    public static class AppCenterHelper
    {
        public static void Enable(bool enabled) => Microsoft.AppCenter.AppCenter.SetEnabled(enabled);

        public static void TrackError(Exception exception) => TrackError(null, exception);

        public static void TrackError(string message, Exception exception)
        {
            try
            {
                // A null message sends no properties; otherwise it sends one property named
                // Message.
                Crashes.TrackError(exception, message == null ? null : new Dictionary<string, string> { { "Message", message } });
            }
            catch (Exception)
            {
            }
        }

        public static void TrackEvent(TrackEvent trackEvent, Dictionary<string, string> properties = null)
        {
            try
            {
                // The event name is the enum member's name.
                Analytics.TrackEvent(trackEvent.ToString(), properties);
            }
            catch (Exception)
            {
            }
        }
    }
}
