/*
 * Runs a property registration and two queries against the stub broker on a free loopback port. A
 * registration returns the stored properties, a query for the same end point finds them, and a
 * query for an unknown end point gets none.
 */
using System.Collections.Generic;
using QuasaVik.ApplicationServices;
using QuasaVik.Domain;
using QuasaVik.Model.PropertyRegistration;
using QuasaVik.Stubs;
using Xunit;

namespace QuasaVik.Tests
{
    public class PropertyRegistrationTests
    {
        [Fact]
        public void RegisteredPropertiesComeBackAndQueriesFindThem()
        {
            int brokerPort = EndPointRegistrationTests.FreePort();
            // The service is created before server.Start, and the nested usings dispose the
            // service before the server.
            using (var server = new RegistrationServer(EndPointRegistrationTests.FreePort(), brokerPort, new string[0]))
            using (var service = new PropertyRegistrationService(new PropertyRegistrationSettings("127.0.0.1", brokerPort, "user-1", "password-1")))
            {
                server.Start();
                var properties = new Dictionary<string, string> { { "color", "red" }, { "size", "L" } };

                var registered = service.RegisterProperty("user-1", new PropertyRegistrationRequest("ep-1", PropertyRegistrationRequest.RegistrationMode.Register, properties));
                Assert.Equal(properties, registered.CustomerProperties);

                var queried = service.RegisterProperty("user-1", new PropertyRegistrationRequest("ep-1", PropertyRegistrationRequest.RegistrationMode.Query, null));
                Assert.Equal(properties, queried.CustomerProperties);

                var other = service.RegisterProperty("user-1", new PropertyRegistrationRequest("ep-2", PropertyRegistrationRequest.RegistrationMode.Query, null));
                // The stub answers an unknown end point with an empty dictionary and stores
                // nothing for a query.
                Assert.Empty(other.CustomerProperties);
            }
        }
    }
}
