/*
 * Registers an endpoint by posting a JSON body to "/endpoints" under a root URL. Register wraps
 * RegisterInternal and turns socket failures into an ApplicationException with a localized
 * message. RegisterInternal copies the request into a JSON data contract, serializes it to UTF-8
 * text and posts it. HTTP 401 and 500 replies become ApplicationExceptions with user-facing
 * messages. After a successful post the reply body is not read, and a fixed response object is
 * returned.
 */
using QuasaVik.Model.EndPointRegistration;
using QuasaVik.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.Text;

namespace QuasaVik.Domain
{
    internal class HttpRegistrar
    {
        readonly string _registrationEndPointRootUrl;

        public HttpRegistrar() { }
        public HttpRegistrar(string registrationEndPointRootUrl)
        {
            _registrationEndPointRootUrl = registrationEndPointRootUrl;
        }
        
        /// <summary>
        /// JSON contract for the post body. DataMember without a Name uses the field name, so the
        /// keys are token, id, cert and version.
        /// </summary>
        [DataContract]
        internal class HttpRegistrationRequest
        {
            [DataMember]internal string token;
            [DataMember]internal string id;
            [DataMember]internal string cert;
            [DataMember]internal string version;
        }


        public EndPointRegistrationResponse Register(EndPointRegistrationRequest request)
        {
            try
            {
                return RegisterInternal(request);
            }
            catch(SocketException sex)
            {
                // Only SocketException is translated here; any other exception from
                // RegisterInternal propagates unchanged.
                Trace.TraceError(sex.ToString());
                throw new ApplicationException(Strings.ServerConnectionIssue, sex);
            }
        }

        public EndPointRegistrationResponse RegisterInternal(EndPointRegistrationRequest request)
        {
            // ClientVersion must be non-null, because ToString is called on it directly. The raw
            // token, not a digest, goes into the body.
            HttpRegistrationRequest httpRegReq = new HttpRegistrationRequest { id = request.EndPointId, token = request.Token, cert = request.EndPointPublicCertificate, version = request.ClientVersion.ToString() };

            //serialize request to public string ( json wire format)
            string httpRegReqStr;
            using (var buffer = new MemoryStream())
            {
                var s = new DataContractJsonSerializer(typeof(HttpRegistrationRequest));
                s.WriteObject(buffer, httpRegReq);
                httpRegReqStr = Encoding.UTF8.GetString(buffer.ToArray());
            }


            // This sets the process-wide ServicePointManager setting, so later connections in the
            // process are also limited to TLS 1.1 and 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
             
            // post it over
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    // UploadString sends a POST by default. The string it returns is discarded.
                    wc.UploadString(_registrationEndPointRootUrl + "/endpoints", httpRegReqStr);
                }
                catch (WebException wex)
                {
                    Trace.TraceError(wex.ToString());
                    // A WebException with no HTTP response, such as a name-resolution failure,
                    // leaves hr null and goes straight to the rethrow below.
                    HttpWebResponse hr = wex.Response as HttpWebResponse;
                    if (hr != null)
                    {
                        switch (hr.StatusCode)
                        {
                            // Only 401 and 500 are mapped to messages; any other status code falls
                            // out of the switch and is rethrown.
                            case HttpStatusCode.Unauthorized:
                                {
                                    throw new ApplicationException(Strings.BadToken);
                                }
                            case HttpStatusCode.InternalServerError:
                                {
                                    throw new ApplicationException(Strings.ServiceIsTemporarilyUnavailable + Environment.NewLine + Strings.RetryMessage);
                                }
                        }
                    } 
                    // A bare throw keeps the original WebException and its stack trace.
                    throw;
                }

                // Placeholder connection details with port "0". None of these values comes from
                // the server.
                return new EndPointRegistrationResponse { MessagingHost = "httpRegOnly.registration.example", MessagingPort = "0", MessagingUserName = "httpRegOnly", MessagingUserPassword = "httpRegOnly" };
            }
        }
    }
}
