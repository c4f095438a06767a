/*
 * Offers two ways to register an endpoint. Register delegates to HttpRegistrar with a URL from the
 * REGISTRATION_URL environment variable or a default. RegisterMessaging runs a message exchange on
 * one explicitly connected transport: it subscribes to a private reply topic, checks the
 * subscription with a loopback message, and sends the serialized request. It then waits for the
 * reply, publishes the same request to notifyTokenUsed, and decrypts the reply. One listener
 * forwards every message to a swappable handler, so the current phase decides which completion
 * source a message completes.
 */
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsMessaging.InfrastructureServices;
using QuasaVik.Domain;
using QuasaVik.InfrastructureServices;
using QuasaVik.Model.EndPointRegistration;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace QuasaVik.DomainServices
{
    /// <summary>
    /// Registers an endPoint with the registration service
    /// </summary>
    class EndPointRegistrar
    {
        readonly Func<TransportServiceOptions, ITransportService> _transportServiceFactory;
        readonly EndPointRegistrationSerializationService _endPointRegistrationSerializer;

        public EndPointRegistrar(Func<TransportServiceOptions, ITransportService> transportServiceFactory, EndPointRegistrationSerializationService endPointRegistrationSerializer)
        {
            _transportServiceFactory = transportServiceFactory;
            _endPointRegistrationSerializer = endPointRegistrationSerializer;
        }


        public EndPointRegistrationResponse Register(EndPointRegistrationRequest request)
        {
            //request registration details from endpoint
            return new HttpRegistrar(Environment.GetEnvironmentVariable("REGISTRATION_URL") ?? "https://epreg.registration.example").Register(request);
        }
        public EndPointRegistrationResponse RegisterMessaging(EndPointRegistrationRequest request)
        {
            var endPointRegistrationServiceResponseTS = new TaskCompletionSource<String>();

            var testReadyResponse = new TaskCompletionSource<String>();

             // This must equal the user name EndPointRegistrationSettings derives from the same
             // token. request.Token must be non-null, because TokenMd5 hashes it directly.
             String userName = "reguser-" + request.TokenMd5;
            
            request.ResponseTopic = "cloudstairs/private/" + userName + "/registerEndPoint/" + Guid.NewGuid().ToString("N");

            Trace.TraceInformation("request.ResponseTopic =  " + request.ResponseTopic);

            // The transport is created without automatic connection and connected explicitly, so
            // it is connected before the subscription is made.
            using (var transportS = _transportServiceFactory(new TransportServiceOptions { AutoConnection = false }))
            {
                transportS.ExplicitConnect();

                //make ready to listen for response
                Action<String> handleResponse = (_) => { };

                // The lambda captures the handleResponse variable itself, not its current value.
                // Later reassignments of handleResponse therefore change where incoming messages
                // go.
                transportS.ListenOnMessages(request.ResponseTopic, (String responseXml) =>
                {
                    Trace.TraceInformation("Response: " + responseXml);
                    handleResponse(responseXml);
                }
                );


                Trace.TraceInformation("Sending testReady");
                // Sends "testReady" to itself to confirm the subscription is live before the real
                // request goes out; a loopback that never comes back ends in a timeout.
                handleResponse = (r) => testReadyResponse.TrySetResult(r);
                transportS.SendMessage(request.ResponseTopic, "testReady");
                // The loopback gets 10 seconds. Only after it returns is the real request sent.
                if (!testReadyResponse.Task.Wait(10000))
                {
                    throw new TimeoutException("testReady");
                }

                //serialize request to public string ( xml wire format)
                String publicRequestString = _endPointRegistrationSerializer.RequestToPublicString(request);
                Trace.TraceInformation("Sending registerEndPoint request for " + request.EndPointId);
                // send it 
                handleResponse = (r) => endPointRegistrationServiceResponseTS.TrySetResult(r);
                // The handler is switched before sending, so the reply completes the registration
                // source. TrySetResult ignores any further messages once that source is set.
                transportS.SendMessage("cloudstairs/public/registerEndPoint", publicRequestString);

                //wait for response here
                if (!endPointRegistrationServiceResponseTS.Task.Wait(40000))
                {
                    // The service reply gets 40 seconds, counted from after the send.
                    throw new TimeoutException("registration");
                }

                // The handler is reset to a no-op, so messages arriving after the reply are
                // ignored. notifyTokenUsed reuses the request text. The reply is then decrypted
                // with the raw token as the secret.
                Trace.TraceInformation("Sending notifyTokenUsed for " + request.EndPointId);
                handleResponse = (_)=> { };
                transportS.SendMessage("cloudstairs/public/notifyTokenUsed", publicRequestString);

                //serialize response from public string ( xml wire format)
                return _endPointRegistrationSerializer.ResponseFromPublicString(endPointRegistrationServiceResponseTS.Task.Result, request.Token);
            }

        }



    }
}
