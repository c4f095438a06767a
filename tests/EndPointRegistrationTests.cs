/*
 * Checks end point registration from four sides: against the in-process RegistrationServer over
 * HTTP, against a bare listener that answers 500, through the serializer alone, and through
 * EndPointRegistrar with a transport that never delivers. The HTTP tests point the service at
 * their listener through the REGISTRATION_URL variable that Register sets, and FreePort supplies
 * the loopback ports.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudStairsEndPointCore.Infrastructure;
using GaltaNorMessaging.InfrastructureServices.Security;
using QuasaVik.ApplicationServices;
using QuasaVik.DomainServices;
using QuasaVik.InfrastructureServices;
using QuasaVik.Model.EndPointRegistration;
using QuasaVik.Resources;
using QuasaVik.Stubs;
using Xunit;

namespace QuasaVik.Tests
{
    public class EndPointRegistrationTests
    {
        /// <summary>
        /// Lets the OS pick a free loopback port by binding port 0, then stops the listener so the
        /// caller can bind that port itself.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static EndPointRegistrationResponse Register(int httpPort, string token)
        {
            // The environment variable is process-wide, so it stays set after the call and each
            // Register call overwrites it.
            Environment.SetEnvironmentVariable("REGISTRATION_URL", "http://127.0.0.1:" + httpPort);
            using (var service = new EndPointRegistrationService(token))
            {
                return service.RegisterEndPoint(new EndPointRegistrationRequest { EndPointId = "ep-1", EndPointPublicCertificate = "cert-1", ClientVersion = new Version(1, 2, 3, 4) });
            }
        }

        [Fact]
        public void RegistersWithAListedTokenOnce()
        {
            int httpPort = FreePort();
            using (var server = new RegistrationServer(httpPort, FreePort(), new[] { "token-1" }))
            {
                server.Start();
                Assert.Equal("httpRegOnly", Register(httpPort, "token-1").MessagingUserName);
                Assert.Equal(new RegisteredEndPoint("ep-1", "1.2.3.4", "cert-1"), Assert.Single(server.EndPoints));

                // The second use of the same token gets 401 from the stub, and the service is
                // expected to report that as an ApplicationException carrying BadToken.
                var refused = Assert.Throws<ApplicationException>(() => Register(httpPort, "token-1"));
                Assert.Equal(Strings.BadToken, refused.Message);
            }
        }

        [Fact]
        public void ServerFailureAsksToRetry()
        {
            int httpPort = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
                listener.Start();
                // Answers only the first request, with status 500.
                Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                });

                var failure = Assert.Throws<ApplicationException>(() => Register(httpPort, "token-1"));
                // The two messages are expected joined by Environment.NewLine, in this order.
                Assert.Equal(Strings.ServiceIsTemporarilyUnavailable + Environment.NewLine + Strings.RetryMessage, failure.Message);
            }
        }

        [Fact]
        public void RequestCarriesTheTokenHashAndNeverTheToken()
        {
            var serializer = new EndPointRegistrationSerializationService(new PasswordBasedEncryptDescryptService());
            var request = new EndPointRegistrationRequest { Token = "secret-token", EndPointId = "ep-1", ClientVersion = new Version(1, 0), ResponseTopic = "reply" };

            string xml = serializer.RequestToPublicString(request);
            // The public string must not hold the token text; reading it back yields no token but
            // the same TokenSha256 as the request.
            Assert.DoesNotContain("secret-token", xml);

            var read = serializer.RequestFromPublicString(xml);
            Assert.Null(read.Token);
            Assert.Equal(request.TokenSha256, read.TokenSha256);
            Assert.Equal("ep-1", read.EndPointId);
            Assert.Equal(new Version(1, 0), read.ClientVersion);
        }

        [Fact]
        public void ResponseReadsBackOnlyWithItsSecret()
        {
            var serializer = new EndPointRegistrationSerializationService(new PasswordBasedEncryptDescryptService());
            var response = new EndPointRegistrationResponse { MessagingHost = "broker", MessagingPort = "8883", MessagingUserName = "user", MessagingUserPassword = "password" };

            string xml = serializer.ResponseToPublicString(response, "secret");

            var read = serializer.ResponseFromPublicString(xml, "secret");
            Assert.Equal(new[] { "broker", "8883", "user", "password" }, new[] { read.MessagingHost, read.MessagingPort, read.MessagingUserName, read.MessagingUserPassword });
            // ThrowsAny fixes only that reading with a different secret fails, not which exception
            // type it raises.
            Assert.ThrowsAny<Exception>(() => serializer.ResponseFromPublicString(xml, "another"));
        }

        /// <summary>
        /// A broker that takes every message and delivers none back.
        /// </summary>
        class SilentTransport : ITransportService
        {
            public void ExplicitConnect() { }
            public void ListenOnMessages(string topic, Action<string> onMessage, TimeSpan? timeout = null) { }
            public void SendMessage(string topic, string message) { }
            public void Dispose() { }
        }

        [Fact]
        public async Task MessagingRegistrationTimesOutWhenTheLoopbackNeverComesBack()
        {
            var registrar = new EndPointRegistrar(_ => new SilentTransport(), new EndPointRegistrationSerializationService(new PasswordBasedEncryptDescryptService()));
            var registration = Task.Run(() => registrar.RegisterMessaging(new EndPointRegistrationRequest { Token = "token-1", EndPointId = "ep-1", ClientVersion = new Version(1, 0) }));

            // WhenAny returns the registration task only if it ends within 30 seconds, so the
            // registrar's own timeout must be shorter than that.
            Assert.Same(registration, await Task.WhenAny(registration, Task.Delay(30000)));
            // A faulted task's Exception is an AggregateException whose InnerException is the
            // first failure, here the expected TimeoutException; if the registration returned
            // normally, Exception is null and this line fails.
            Assert.IsType<TimeoutException>(registration.Exception.InnerException);
        }
    }
}
