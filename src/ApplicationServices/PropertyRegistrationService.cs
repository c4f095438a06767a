/*
 * Registers a property for a named user through a private Autofac container built around the
 * supplied settings. The settings object is captured by the connection-info parameter lambdas, so
 * its messaging values are read each time connection info is resolved rather than copied at
 * construction. Unlike the end point service, nothing here is registered as a single instance, so
 * each registration resolves its own transport and encryption services. Dispose releases the
 * container and must follow all RegisterProperty calls.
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
using QuasaVik.Model.PropertyRegistration;

namespace QuasaVik.ApplicationServices
{
    /// <summary>
    /// Service for registering properties.
    /// </summary>
    internal class PropertyRegistrationService : IDisposable
    {
        private IContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyRegistrationService"/> class.
        /// </summary>
        /// <param name="registrationSettings">The registration settings.</param>
        public PropertyRegistrationService( PropertyRegistrationSettings registrationSettings )
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<PropertyRegistrar>().AsSelf().FindInternalConstructors();
            // Constructor arguments are matched by name. The expected certificate is taken from
            // the settings' MqttServerCertificates property.
            builder.RegisterType<MessagingConnectionInfo>()
                .AsSelf()
                .WithParameter( 
                    ( p, c ) => p.Name == "host", 
                    ( p, c ) => registrationSettings.MessagingHost )
                .WithParameter(
                    ( p, c ) => p.Name == "port",
                    ( p, c ) => registrationSettings.MessagingPort )
                .WithParameter(
                    ( p, c ) => p.Name == "clientId",
                    ( p, c ) => registrationSettings.MessagingClientId )
                .WithParameter(
                    ( p, c ) => p.Name == "user",
                    ( p, c ) => registrationSettings.MessagingUser )
                .WithParameter(
                    ( p, c ) => p.Name == "password",
                    ( p, c ) => registrationSettings.MessagingPassword )
                .WithParameter(
                    ( p, c ) => p.Name == "expectedCertificate",
                    ( p, c ) => registrationSettings.MqttServerCertificates
                
                );

            builder.RegisterType<MessagingTransportService>().AsImplementedInterfaces();
            builder.RegisterType<EncryptDescryptService>().AsSelf();
            builder.RegisterType<PropertyRegistrationSerializationService>().AsSelf();
            builder.RegisterType<PasswordBasedEncryptDescryptService>().AsSelf();
            _container = builder.Build();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The atomic swap makes repeated or concurrent Dispose calls dispose the container at
            // most once.
            var c = Interlocked.Exchange( ref _container, null );
            if (c != null)
            {
                c.Dispose();
            }
        }

        /// <summary>
        /// Registers the property.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="request">The request.</param>
        /// <returns>PropertyRegistrationResponse.</returns>
        public PropertyRegistrationResponse RegisterProperty( string userName, PropertyRegistrationRequest request )
        {
            // A new registrar is resolved on each call, with new instances of any dependencies
            // registered here, because every registration uses Autofac's default per-dependency
            // lifetime.
            return _container.Resolve<PropertyRegistrar>().Register( userName, request );
        }
    }
}
