/*
 * Turns the command line into one of two registrations and prints the reply. register-endpoint
 * prints the messaging host, port, user name and password that EndPointRegistrationService
 * returns. register-property prints the end point's properties as key=value lines. Main returns 0
 * on success, 1 when a step throws (with its message on standard error) and 2 for any other
 * command line.
 */
using System;
using System.Collections.Generic;
using QuasaVik.ApplicationServices;
using QuasaVik.Domain;
using QuasaVik.Model.EndPointRegistration;
using QuasaVik.Model.PropertyRegistration;

namespace QuasaVik
{
    /// <summary>
    /// The console start: registers an end point, or registers and queries its properties.
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // Takes three or four arguments: a token, an end point id and an optional
                // certificate; a fifth argument falls through to the usage text.
                if (args.Length >= 3 && args.Length <= 4 && args[0] == "register-endpoint")
                {
                    return RegisterEndPoint(args);
                }
                PropertyRegistrationRequest.RegistrationMode mode;
                int port;
                // Enum.TryParse without ignoreCase is case-sensitive, so a mode name must match
                // its case exactly; a non-numeric port also falls through to usage.
                if (args.Length >= 7 && args[0] == "register-property" && int.TryParse(args[2], out port) && Enum.TryParse(args[6], out mode))
                {
                    var properties = new Dictionary<String, String>();
                    for (int i = 7; i < args.Length; i++)
                    {
                        // Splitting at the first = only keeps later ones in the value: color=a=b
                        // gives key color and value a=b. A repeated key keeps its last value.
                        var pair = args[i].Split('=', 2);
                        if (pair.Length != 2)
                        {
                            return Usage();
                        }
                        properties[pair[0]] = pair[1];
                    }
                    using (var service = new PropertyRegistrationService(new PropertyRegistrationSettings(args[1], port, args[3], args[4])))
                    {
                        // args[3] serves both as the broker user in the settings and as the user
                        // the registration is made for.
                        var response = service.RegisterProperty(args[3], new PropertyRegistrationRequest(args[5], mode, properties));
                        foreach (var property in response.CustomerProperties)
                        {
                            Console.WriteLine(property.Key + "=" + property.Value);
                        }
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            // Reached for any argument list that matches neither form, including an empty one.
            return Usage();
        }

        static int RegisterEndPoint(string[] args)
        {
            using (var service = new EndPointRegistrationService(args[1]))
            {
                var response = service.RegisterEndPoint(new EndPointRegistrationRequest
                {
                    EndPointId = args[2],
                    EndPointPublicCertificate = args.Length > 3 ? args[3] : null,
                    ClientVersion = typeof(Program).Assembly.GetName().Version
                });
                Console.WriteLine("host: " + response.MessagingHost);
                Console.WriteLine("port: " + response.MessagingPort);
                Console.WriteLine("user name: " + response.MessagingUserName);
                Console.WriteLine("password: " + response.MessagingUserPassword);
            }
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: QuasaVik register-endpoint <token> <endPointId> [<publicCertificate>]");
            Console.Error.WriteLine("       QuasaVik register-property <host> <port> <user> <password> <endPointId> <Register|Query> [<key>=<value> ...]");
            return 2;
        }
    }
}
