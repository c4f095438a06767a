/*
 * Converts property registration requests and responses to and from XML text with
 * DataContractSerializer over DTOs. No encryption is applied. Mode travels as the enum member name
 * and is parsed back by name. A response carries only the customer property dictionary. Both
 * conversion helpers use Encoding.Default for the XML bytes.
 */
using QuasaVik.Model.PropertyRegistration;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace QuasaVik.InfrastructureServices
{
    public class PropertyRegistrationSerializationService
    {
        public string RequestToPublicString(PropertyRegistrationRequest request)
        {
            // Mode.ToString() writes the member name, for example "Query" rather than 1.
            PropertyRegistrationRequestDTO rrdto = new PropertyRegistrationRequestDTO { CustomerProperties = request.CustomerProperties, Mode = request.Mode.ToString(), EndPointId = request.EndPointId, ResponseTopic = request.ResponseTopic };

            return ToXml(rrdto);
        }

        public PropertyRegistrationRequest RequestFromPublicString(string requestXml)
        {
            var rrdto = FromXml<PropertyRegistrationRequestDTO>(requestXml);
            // Enum.Parse is case-sensitive here, so "query" or an unknown name throws
            // ArgumentException. The constructor rejects a null or empty EndPointId, and
            // ResponseTopic is set afterward through the initializer.
            return new PropertyRegistrationRequest(rrdto.EndPointId, (PropertyRegistrationRequest.RegistrationMode)Enum.Parse(typeof(PropertyRegistrationRequest.RegistrationMode), rrdto.Mode), rrdto.CustomerProperties) { ResponseTopic = rrdto.ResponseTopic };
        }

        public string ResponseToPublicString(PropertyRegistrationResponse response)
        {
            PropertyRegistrationResponseDTO prdto = new PropertyRegistrationResponseDTO { CustomerProperties = response.CustomerProperties };
            return ToXml(prdto);
        }

        public PropertyRegistrationResponse ResponseFromPublicString(string responseXml)
        {
            var prdto = FromXml<PropertyRegistrationResponseDTO>(responseXml);
            // A null dictionary from the XML is replaced with an empty one by the response
            // constructor.
            return new PropertyRegistrationResponse(prdto.CustomerProperties);
        }

        T FromXml<T>(string objectXml)
        {
            DataContractSerializer ds = new DataContractSerializer(typeof(T));
            using (var buffer = new MemoryStream(Encoding.Default.GetBytes(objectXml)))
            {
                return (T)ds.ReadObject(buffer);
            }
        }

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
