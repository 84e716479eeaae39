// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): plain stand-in of the crash and analytics
// reporting service. It sends nothing anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void SetUserId(string userId)
        {
        }

        /// <summary>
        /// Starts nothing: the services' types are accepted and no data is ever sent.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
    }

    public delegate bool ShouldAwaitUserConfirmationCallback();

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public byte[] Data { get; private set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string filename, string contentType)
        {
            return new ErrorAttachmentLog { Data = data, FileName = filename, ContentType = contentType };
        }
    }

    public static class Crashes
    {
        /// <summary>
        /// Asked before a crash report would be sent; the stand-in never sends one.
        /// </summary>
        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation { get; set; }

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }

        /// <summary>
        /// Accepts a handled error for reporting; nothing is sent.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
        }
    }
}
