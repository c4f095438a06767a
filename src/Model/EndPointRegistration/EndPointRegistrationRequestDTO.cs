/*
 * Wire shape of an endpoint registration request for DataContractSerializer. It carries the
 * token's SHA-256 digest in place of the token.
 */
using System;

namespace QuasaVik.Model.EndPointRegistration
{
    public class EndPointRegistrationRequestDTO
    {
        public String TokenSha256 { get; set; }

        public Version ClientVersion { get; set; }

        public String EndPointPublicCertificate { get; set; }

        public String EndPointId { get; set; } 
        
        public String ResponseTopic { get; set; }
    }
}
