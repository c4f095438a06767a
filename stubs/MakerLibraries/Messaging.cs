// Stand-in for the maker's messaging library, which can't be had here: only the members that
// this project calls. The transport is an MQTT client handed on to MQTTnet, over plain TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsMessaging.InfrastructureServices;
using MQTTnet;

namespace CloudStairsEndPointCore.Infrastructure
{
    /// <summary>
    /// Sends and receives text messages on broker topics.
    /// </summary>
    public interface ITransportService : IDisposable
    {
        void ExplicitConnect();

        void ListenOnMessages(String topic, Action<String> onMessage, TimeSpan? timeout = null);

        void SendMessage(String topic, String message);
    }
}

namespace CloudStairsMessaging.InfrastructureServices
{
    /// <summary>
    /// How a transport behaves; without AutoConnection its caller connects with ExplicitConnect.
    /// </summary>
    public class TransportServiceOptions
    {
        public bool AutoConnection { get; set; } = true;
    }
}

namespace GaltaNorMessaging.InfrastructureServices
{
    /// <summary>
    /// Registered by the project and resolved by nothing.
    /// </summary>
    public class TransportServiceScope
    {
    }
}

namespace GaltaNorMessaging.InfrastructureServices.Messaging
{
    /// <summary>
    /// Where and as whom a transport connects to the broker.
    /// </summary>
    public class MessagingConnectionInfo
    {
        public MessagingConnectionInfo(String host, int port, String clientId, String user, String password, IEnumerable<X509Certificate2> expectedCertificate)
        {
            Host = host;
            Port = port;
            ClientId = clientId;
            User = user;
            Password = password;
            ExpectedCertificate = expectedCertificate;
        }

        public String Host { get; private set; }
        public int Port { get; private set; }
        public String ClientId { get; private set; }
        public String User { get; private set; }
        public String Password { get; private set; }
        public IEnumerable<X509Certificate2> ExpectedCertificate { get; private set; }
    }

    /// <summary>
    /// MQTT transport: each topic listened on hands the text of its messages to its handler.
    /// </summary>
    public class MessagingTransportService : ITransportService
    {
        readonly MessagingConnectionInfo _connectionInfo;
        readonly TransportServiceOptions _options;
        readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        readonly ConcurrentDictionary<String, Action<String>> _handlers = new ConcurrentDictionary<String, Action<String>>();

        public MessagingTransportService(MessagingConnectionInfo connectionInfo, TransportServiceOptions options = null)
        {
            _connectionInfo = connectionInfo;
            _options = options ?? new TransportServiceOptions();
            _client.ApplicationMessageReceivedAsync += e =>
            {
                Action<String> onMessage;
                if (_handlers.TryGetValue(e.ApplicationMessage.Topic, out onMessage))
                {
                    onMessage(e.ApplicationMessage.ConvertPayloadToString());
                }
                return Task.CompletedTask;
            };
        }

        public void ExplicitConnect()
        {
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(_connectionInfo.Host, _connectionInfo.Port)
                .WithClientId(_connectionInfo.ClientId)
                .WithCredentials(_connectionInfo.User, _connectionInfo.Password)
                .Build();
            _client.ConnectAsync(options).GetAwaiter().GetResult();
        }

        public void ListenOnMessages(String topic, Action<String> onMessage, TimeSpan? timeout = null)
        {
            AutoConnect();
            _handlers[topic] = onMessage;
            using (var cancellation = new CancellationTokenSource(timeout ?? Timeout.InfiniteTimeSpan))
            {
                _client.SubscribeAsync(topic, cancellationToken: cancellation.Token).GetAwaiter().GetResult();
            }
        }

        public void SendMessage(String topic, String message)
        {
            AutoConnect();
            _client.PublishStringAsync(topic, message).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            if (_client.IsConnected)
            {
                _client.DisconnectAsync().GetAwaiter().GetResult();
            }
            _client.Dispose();
        }

        void AutoConnect()
        {
            if (_options.AutoConnection && !_client.IsConnected)
            {
                ExplicitConnect();
            }
        }
    }
}
