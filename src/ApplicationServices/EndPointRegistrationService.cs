/*
 * Builds a private Autofac container that wires an end point registrar to its messaging,
 * encryption and serialization dependencies, then passes each registration request to a newly
 * resolved registrar. The registration token given to the constructor is injected into the
 * settings component and also stamped onto every request. Messaging connection details are not
 * passed in directly; they are read from the resolved settings whenever connection info is built.
 * The container lives as long as the instance, so registration calls must come before Dispose.
 */
using System;
using System.Threading;
using Autofac;
using GaltaNor.Infrastructure.Autofac;
using GaltaNorMessaging.InfrastructureServices;
using GaltaNorMessaging.InfrastructureServices.Messaging;
using GaltaNorMessaging.InfrastructureServices.Security;
using QuasaVik.Domain;
using QuasaVik.DomainServices;
using QuasaVik.InfrastructureServices;
using QuasaVik.Model.EndPointRegistration;

namespace QuasaVik.ApplicationServices
{
    /// <summary>
    /// Service for registering end points against a remote service.
    /// </summary>
    internal class EndPointRegistrationService : IDisposable
    {
        /// <summary>
        /// Owned container. Dispose sets it to null, so RegisterEndPoint can only resolve a
        /// registrar before disposal.
        /// </summary>
        private IContainer _container;
        private readonly string _registrationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointRegistrationService"/> class.
        /// </summary>
        public EndPointRegistrationService( string registrationToken )
        {
            _registrationToken = registrationToken;
            var builder = new ContainerBuilder();
            builder.RegisterType<EndPointRegistrar>().AsSelf().FindInternalConstructors();
            builder.RegisterType<PropertyRegistrar>().AsSelf().FindInternalConstructors();
            // Each constructor argument is matched by parameter name. Its value is supplied lazily
            // at resolve time by resolving the settings component, so host, port, client id, user,
            // password and expected certificate come from settings built with this service's
            // token.
            builder.RegisterType<MessagingConnectionInfo>()
                .AsSelf()
                .WithParameter( 
                    ( p, c ) => p.Name == "host", 
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingHost )
                .WithParameter(
                    ( p, c ) => p.Name == "port",
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingPort )
                .WithParameter(
                    ( p, c ) => p.Name == "clientId",
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingClientId )
                .WithParameter(
                    ( p, c ) => p.Name == "user",
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingUser )
                .WithParameter(
                    ( p, c ) => p.Name == "password",
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingPassword )
                .WithParameter(
                    ( p, c ) => p.Name == "expectedCertificate",
                    ( p, c ) => c.Resolve<EndPointRegistrationSettings>().MessagingServerCertificates
                
                );

            // The transport and both encryption services are single instances, so every
            // registration through this container shares them. The other types use Autofac's
            // default lifetime and are created anew for each resolution.
            builder.RegisterType<MessagingTransportService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TransportServiceScope>().AsSelf();
            builder.RegisterType<EncryptDescryptService>().AsSelf().SingleInstance();

            builder.RegisterType<EndPointRegistrationSettings>().AsSelf().FindInternalConstructors().WithParameter( "token", registrationToken );

            builder.RegisterType<EndPointRegistrationSerializationService>().AsSelf();
            builder.RegisterType<PasswordBasedEncryptDescryptService>().AsSelf().SingleInstance();
            _container = builder.Build();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Swapping the field to null atomically means only the first of several, possibly
            // concurrent, Dispose calls disposes the container.
            var c = Interlocked.Exchange( ref _container, null );
            if (c != null)
            {
                c.Dispose();
            }
        }

        /// <summary>
        /// Registers the end point.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>EndPointRegistrationResponse.</returns>
        public EndPointRegistrationResponse RegisterEndPoint( EndPointRegistrationRequest request )
        {
            // Overwrites any token the caller set, so the request object passed in is modified.
            request.Token = _registrationToken;
            return _container.Resolve<EndPointRegistrar>().Register( request );
        }
    }
}
