/*
 * Messaging connection details produced by registration. The port is a string so that it can be
 * encrypted like the other fields.
 */
using System;
namespace QuasaVik.Model.EndPointRegistration
{
    public class EndPointRegistrationResponse
    {
        public String MessagingHost { get; set; }

        public String MessagingPort { get; set; }

        public String MessagingUserName { get; set; }

        public String MessagingUserPassword { get; set; }
    }
}
