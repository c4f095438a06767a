/*
 * Fixed English user messages exposed as properties; the tests compare exception messages with
 * them, such as ServiceIsTemporarilyUnavailable and RetryMessage joined by a newline.
 */
namespace QuasaVik.Resources
{
    /// <summary>
    /// The messages that the program shows its user.
    /// </summary>
    internal static class Strings
    {
        public static string ServerConnectionIssue { get { return "The registration server could not be reached."; } }
        public static string BadToken { get { return "The registration token is not valid or has already been used."; } }
        public static string ServiceIsTemporarilyUnavailable { get { return "The registration service is temporarily unavailable."; } }
        public static string RetryMessage { get { return "Please try again later."; } }
    }
}
