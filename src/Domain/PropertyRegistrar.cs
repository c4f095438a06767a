/*
 * Sends a property registration request over the messaging transport and waits for one reply. Each
 * call creates a private reply topic from the user name and a fresh GUID. It subscribes to that
 * topic before publishing the serialized request on the public registerProperty topic. It then
 * blocks for up to 20 seconds for the first reply, deserializes it, and disposes of the transport
 * when the using block ends.
 */
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsMessaging.InfrastructureServices;
using QuasaVik.InfrastructureServices;
using QuasaVik.Model.PropertyRegistration;
using System;
using System.Threading.Tasks;

namespace QuasaVik.Domain
{
    internal class PropertyRegistrar
    {
        readonly Func<ITransportService> _transportServiceFactory;
        readonly PropertyRegistrationSerializationService _propertyRegistrationSerializer;

        public PropertyRegistrar(Func<ITransportService> transportServiceFactory, PropertyRegistrationSerializationService propertyRegistrationSerializer)
        {
            _transportServiceFactory = transportServiceFactory;
            _propertyRegistrationSerializer = propertyRegistrationSerializer;
        }


        public PropertyRegistrationResponse Register(String userName, PropertyRegistrationRequest request)
        {
            TaskCompletionSource<String> tcs = new TaskCompletionSource<String>();

            // GUID format "N" is 32 hex digits without hyphens. Because the topic is unique per
            // call, replies to concurrent registrations by the same user cannot be confused.
            request.ResponseTopic = "cloudstairs/private/" + userName + "/registerProperty/" + Guid.NewGuid().ToString("N");

            using (var ts = _transportServiceFactory())
            {
                // The subscription is made before the send so that a fast reply is not missed.
                ts.ListenOnMessages(request.ResponseTopic, (String responseXml) =>
                {
                    // A second reply on the topic is dropped.
                    tcs.TrySetResult(responseXml);
                }
                , timeout: new TimeSpan(0, 0, 10));

                String publicRequestString = _propertyRegistrationSerializer.RequestToPublicString(request);

                // send it 
                ts.SendMessage("cloudstairs/public/registerProperty", publicRequestString);

                //wait for response here
                if (!tcs.Task.Wait(20000))
                {
                    // The 20000 ms wait is separate from the 10-second timeout passed to
                    // ListenOnMessages.
                    throw new TimeoutException("registration");
                }

                // Result does not block here, because Wait has already returned true.
                return _propertyRegistrationSerializer.ResponseFromPublicString(tcs.Task.Result);
            }

        }
    }
}
