// Stand-in for the maker's Autofac extension library (GaltaNor.Infrastructure.Autofac), which
// can't be had here: only the member that this project calls.
using System.Reflection;
using Autofac;
using Autofac.Builder;

namespace GaltaNor.Infrastructure.Autofac
{
    /// <summary>
    /// Registration extensions for Autofac.
    /// </summary>
    public static class AutofacRegistrationExtensions
    {
        /// <summary>
        /// Lets Autofac use the non-public constructors of the type as well as its public ones.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> FindInternalConstructors<TLimit, TReflectionActivatorData, TStyle>(this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> registration)
            where TReflectionActivatorData : ReflectionActivatorData
        {
            return registration.FindConstructorsWith(type => type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
        }
    }
}
