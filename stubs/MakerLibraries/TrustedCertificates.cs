// Stand-in for the maker's trusted certificate store (CloudStairsEndPointTrustedStore), which
// can't be had here: a store that holds no certificates.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CloudStairsEndPointTrustedStore.Repositories
{
    /// <summary>
    /// The certificates that the end point trusts.
    /// </summary>
    public static class TrustedCertificates
    {
        public static IEnumerable<X509Certificate2> Certificates
        {
            get { return new X509Certificate2[0]; }
        }
    }
}
