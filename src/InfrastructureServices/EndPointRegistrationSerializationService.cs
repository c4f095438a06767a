/*
 * Converts endpoint registration requests and responses to and from XML text with
 * DataContractSerializer over plain DTOs. A request carries only the token's SHA-256 digest, never
 * the raw token. Each response field is encrypted with a caller-supplied secret by the injected
 * password-based service and stored as Base64. Both directions encode and decode the XML bytes
 * through Encoding.Default, so the sending and receiving ends must use the same encoding.
 */
using GaltaNorMessaging.InfrastructureServices.Security;
using QuasaVik.Model.EndPointRegistration;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace QuasaVik.InfrastructureServices
{
    public class EndPointRegistrationSerializationService
    {
        PasswordBasedEncryptDescryptService _encryptService;
        public EndPointRegistrationSerializationService(PasswordBasedEncryptDescryptService encryptService)
        {
            _encryptService = encryptService;
        }

        public String RequestToPublicString(EndPointRegistrationRequest request)
        {
            // TokenSha256 is computed from Token when Token is set. The raw Token itself is not
            // copied into the DTO.
            EndPointRegistrationRequestDTO ep = new EndPointRegistrationRequestDTO { TokenSha256 = request.TokenSha256, ClientVersion = request.ClientVersion, EndPointId = request.EndPointId, EndPointPublicCertificate = request.EndPointPublicCertificate, ResponseTopic = request.ResponseTopic };

            return ToXml(ep);
        }

        public EndPointRegistrationRequest RequestFromPublicString(string requestXml)
        {
            EndPointRegistrationRequestDTO ep = FromXml<EndPointRegistrationRequestDTO>(requestXml);

            // Token stays null on the rebuilt request, so its TokenSha256 getter returns the
            // digest stored here.
            return new EndPointRegistrationRequest { ClientVersion = ep.ClientVersion, EndPointId = ep.EndPointId, EndPointPublicCertificate = ep.EndPointPublicCertificate, TokenSha256 = ep.TokenSha256, ResponseTopic = ep.ResponseTopic };
        }

        public String ResponseToPublicString(EndPointRegistrationResponse response, String responseEncryptionSecret)
        {
            // Each field is encrypted separately and Base64-encoded, so the XML holds four
            // independent text values.
            Func<String, string> encrypt = (String plain) => Convert.ToBase64String(this._encryptService.Encrypt(plain, responseEncryptionSecret));

            EndPointRegistrationResponseDTO erresp = new EndPointRegistrationResponseDTO
            {
                MessagingHostEncrypted = encrypt(response.MessagingHost),
                MessagingUserNameEncrypted = encrypt(response.MessagingUserName),
                MessagingUserPasswordEncrypted = encrypt(response.MessagingUserPassword),
                MessagingPortEncrypted = encrypt(response.MessagingPort)
            };
            return ToXml(erresp);
        }

        public EndPointRegistrationResponse ResponseFromPublicString(string responseXml, string responseEncryptionSecret)
        {
            // The secret must match the one used in ResponseToPublicString. EndPointRegistrar
            // passes the raw token, which the request sends only as a digest.
            Func<string, string> decrypt = (String cipher) => this._encryptService.Decrypt(Convert.FromBase64String(cipher), responseEncryptionSecret);

            var ep = FromXml<EndPointRegistrationResponseDTO>(responseXml);
            return new EndPointRegistrationResponse
            {
                MessagingHost = decrypt(ep.MessagingHostEncrypted),
                MessagingUserName = decrypt(ep.MessagingUserNameEncrypted),
                MessagingUserPassword = decrypt(ep.MessagingUserPasswordEncrypted),
                MessagingPort = decrypt(ep.MessagingPortEncrypted)
            };
        }

        /// <summary>
        /// The DTOs carry no DataContract attributes, so DataContractSerializer serializes their
        /// public read/write properties.
        /// </summary>
        T FromXml<T>(string objectXml)
        {
            DataContractSerializer ds = new DataContractSerializer(typeof(T));
            using (var buffer = new MemoryStream(Encoding.Default.GetBytes(objectXml)))
            {
                return (T)ds.ReadObject(buffer);
            }
        }

        /// <summary>
        /// ToArray returns the whole written buffer, which is turned into text with
        /// Encoding.Default.
        /// </summary>
        private String ToXml<T>(T obj)
        {
            DataContractSerializer ds = new DataContractSerializer(typeof(T));
            using (var buffer = new MemoryStream())
            {
                ds.WriteObject(buffer, obj);
                buffer.Seek(0, SeekOrigin.Begin);
                return Encoding.Default.GetString(buffer.ToArray());
            }
        }

    }
}
