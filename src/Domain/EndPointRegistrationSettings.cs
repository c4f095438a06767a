/*
 * Derives the messaging login used during endpoint registration from a registration token. The
 * user name is "reguser-" plus an MD5 digest of the token, and the password is a SHA-256 digest of
 * the token. Both digests are Base64 text with '/' changed to '_' and '+' to '~'. The host and
 * port are fixed values, the client id is the user name, and server certificates come from the
 * shared trusted-certificate store.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace QuasaVik.Domain
{
    class EndPointRegistrationSettings
    {
        public EndPointRegistrationSettings(String token)
        {
            // The token is hashed as UTF-16 bytes (Encoding.Unicode). The 16-byte MD5 gives 24
            // Base64 characters ending in "==", and the 32-byte SHA-256 gives 44 characters ending
            // in "=". The padding is kept. EndPointRegistrationRequest.TokenMd5 uses the same
            // scheme, so this user name matches the one EndPointRegistrar builds for its reply
            // topic.
            this.MessagingUser = "reguser-" + this.Md5(token);
            this.MessagingPassword = this.Sha256(token);
        }

        public String MessagingClientId
        {
            get { return this.MessagingUser; }
        }

        public String MessagingUser { get; private set; }
        public String MessagingPassword { get; private set; }

        public String MessagingHost { get { return "reg.messaging.example"; } }
        public int MessagingPort { get { return 5671; } }

        public IEnumerable<X509Certificate2> MessagingServerCertificates { get { return CloudStairsEndPointTrustedStore.Repositories.TrustedCertificates.Certificates; } }

        private String Sha256(String data)
        {
            using (System.Security.Cryptography.SHA256 sha256Hasher = System.Security.Cryptography.SHA256.Create())
            {
                return Convert.ToBase64String(sha256Hasher.ComputeHash(System.Text.Encoding.Unicode.GetBytes(data))).Replace('/', '_').Replace('+', '~');
            }
        }
        private String Md5(String data)
        {
            using (System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create())
            {
                return Convert.ToBase64String(md5Hasher.ComputeHash(System.Text.Encoding.Unicode.GetBytes(data))).Replace('/', '_').Replace('+', '~');
            }
        }
    }
}
