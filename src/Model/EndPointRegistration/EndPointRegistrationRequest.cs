/*
 * Holds an endpoint registration request. When the raw Token is set, TokenSha256 and TokenMd5 are
 * computed from its UTF-16 bytes as Base64 with '/' changed to '_' and '+' to '~'. Without a
 * Token, TokenSha256 falls back to a stored value, as on a request rebuilt from XML.
 */
using System;
namespace QuasaVik.Model.EndPointRegistration
{
    public class EndPointRegistrationRequest
    {
        private String _tokenSha256;

        public String Token { get; set; }

        public String TokenSha256
        {
            get
            {
                // While Token is non-null, any value given to the setter is ignored in favour of
                // the freshly computed digest.
                if (Token == null) return _tokenSha256;
                else return Sha256(Token);
            }
            set
            {
                _tokenSha256 = value;
            }
        }

        /// <summary>
        /// This has no stored fallback, so reading it with a null Token throws.
        /// </summary>
        public String TokenMd5
        {
            get
            {
                return Md5(Token);
            }
        }


        public Version ClientVersion { get; set; }

        public String EndPointPublicCertificate { get; set; }

        public String EndPointId { get; set; }

        public String ResponseTopic
        {
            get;
            set;
        }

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
