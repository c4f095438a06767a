// Stand-in for the remote registration service and its message broker, which can't be had here:
// end point registration over HTTP with one-time tokens, and an MQTT broker that answers property
// registrations and queries. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using QuasaVik.InfrastructureServices;
using QuasaVik.Model.PropertyRegistration;

namespace QuasaVik.Stubs
{
    /// <summary>
    /// An end point that the stand-in registered.
    /// </summary>
    public record RegisteredEndPoint(String Id, String Version, String Certificate);

    /// <summary>
    /// The registration service stand-in, started and stopped in-process.
    /// </summary>
    public class RegistrationServer : IDisposable
    {
        readonly HttpListener _http = new HttpListener();
        readonly MqttServer _broker;
        readonly HashSet<String> _unusedTokens;
        readonly PropertyRegistrationSerializationService _serializer = new PropertyRegistrationSerializationService();
        readonly Dictionary<String, Dictionary<String, String>> _properties = new Dictionary<String, Dictionary<String, String>>();

        public RegistrationServer(int httpPort, int brokerPort, IEnumerable<String> tokens)
        {
            _unusedTokens = new HashSet<String>(tokens);
            _http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            _broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(brokerPort)
                .Build());
            _broker.InterceptingPublishAsync += OnPublish;
        }

        public List<RegisteredEndPoint> EndPoints { get; } = new List<RegisteredEndPoint>();

        public void Start()
        {
            _http.Start();
            _broker.StartAsync().GetAwaiter().GetResult();
            Task.Run(ServeHttp);
        }

        public void Dispose()
        {
            _http.Close();
            _broker.StopAsync().GetAwaiter().GetResult();
            _broker.Dispose();
        }

        async Task ServeHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _http.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    context.Response.StatusCode = RegisterEndPoint(context.Request);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Registers the end point posted to /endpoints when its token is listed and not used yet.
        /// </summary>
        int RegisterEndPoint(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/endpoints")
            {
                return 404;
            }
            var body = JsonSerializer.Deserialize<Dictionary<String, String>>(request.InputStream);
            lock (_unusedTokens)
            {
                if (!_unusedTokens.Remove(body["token"]))
                {
                    return 401;
                }
                EndPoints.Add(new RegisteredEndPoint(body["id"], body["version"], body["cert"]));
            }
            Console.WriteLine("registered end point " + body["id"] + ", version " + body["version"] + ", certificate: " + (body["cert"] != null ? "yes" : "no"));
            return 200;
        }

        /// <summary>
        /// Answers a property registration or query with the end point's properties.
        /// </summary>
        Task OnPublish(InterceptingPublishEventArgs e)
        {
            if (e.ApplicationMessage.Topic != "cloudstairs/public/registerProperty")
            {
                return Task.CompletedTask;
            }
            var request = _serializer.RequestFromPublicString(e.ApplicationMessage.ConvertPayloadToString());
            Dictionary<String, String> properties;
            lock (_properties)
            {
                if (!_properties.TryGetValue(request.EndPointId, out properties))
                {
                    properties = new Dictionary<String, String>();
                }
                if (request.Mode == PropertyRegistrationRequest.RegistrationMode.Register)
                {
                    foreach (var property in request.CustomerProperties)
                    {
                        properties[property.Key] = property.Value;
                    }
                    _properties[request.EndPointId] = properties;
                }
                properties = new Dictionary<String, String>(properties);
            }
            var reply = new MqttApplicationMessageBuilder()
                .WithTopic(request.ResponseTopic)
                .WithPayload(_serializer.ResponseToPublicString(new PropertyRegistrationResponse(properties)))
                .Build();
            return _broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(reply) { SenderClientId = "registration-server" });
        }

        static void Main(String[] args)
        {
            using (var server = new RegistrationServer(int.Parse(args[0]), int.Parse(args[1]), args[2].Split(',')))
            {
                server.Start();
                Console.WriteLine("registration server: HTTP on 127.0.0.1:" + args[0] + ", broker on 127.0.0.1:" + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
