/*
 * Wire shape of a registration response. Each property holds the Base64 ciphertext of the matching
 * EndPointRegistrationResponse value.
 */
namespace QuasaVik.Model.EndPointRegistration
{
    public class EndPointRegistrationResponseDTO
    {
        public string MessagingHostEncrypted { get; set; }

        public string MessagingPortEncrypted { get; set; }

        public string MessagingUserNameEncrypted { get; set; }

        public string MessagingUserPasswordEncrypted { get; set; }
    }
}
