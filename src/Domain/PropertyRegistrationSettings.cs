/*
 * Holds messaging connection settings supplied by the caller after registration. The client id
 * mirrors the user name, and server certificates come from the same shared trusted store as
 * EndPointRegistrationSettings.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace QuasaVik.Domain
{
    class PropertyRegistrationSettings
    {
        public PropertyRegistrationSettings(String host, int port, String user, String password)
        {
            this.MessagingHost = host;
            this.MessagingPort = port;
            this.MessagingUser = user;
            this.MessagingPassword = password;
        }

        public String MessagingClientId
        {
            get { return this.MessagingUser; }
        }

        public String MessagingUser { get; private set; }
        public String MessagingPassword { get; private set; }

        public String MessagingHost { get; private set; }
        public int MessagingPort { get; private set; }

        /// <summary>
        /// This is the same certificate source as
        /// EndPointRegistrationSettings.MessagingServerCertificates, under a different property
        /// name.
        /// </summary>
        public IEnumerable<X509Certificate2> MqttServerCertificates { get { return CloudStairsEndPointTrustedStore.Repositories.TrustedCertificates.Certificates; } }
    }
}
