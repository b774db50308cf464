/*
 * Builds an Android HTTP message handler whose trusted certificate list holds the platform's
 * default trusted issuers plus a root certificate read from the app package.
 * CreateHttpClientHandler gathers the system issuers first, then appends the bundled certificate
 * when it parses. Either source may come back empty or null and is then skipped.
 */
using Android.Runtime;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using Xamarin.Android.Net;
using @Object = Java.Lang.Object;

namespace Flow.Maui.Utils
{
    public class LetsEncryptHostFix
    {
        private async Task<X509Certificate?> GetNewProdCert()
        {
            await using Stream dataStream = await FileSystem.OpenAppPackageFileAsync("ISRG_Root_X1.cer");
            {
                // If no X.509 factory is returned, null comes back and the handler gets only the
                // platform certificates.
                var factory = CertificateFactory.GetInstance("X.509");
                return (factory != null)
                    ? (X509Certificate)await factory.GenerateCertificateAsync(dataStream)
                    : null;
            }
        }

        private X509Certificate[] GetPlatformTrustedCerts()
        {
            var trustManagerFactory =
                TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            // A null KeyStore makes the factory use the system's default trust store.
            trustManagerFactory?.Init((KeyStore?)null);
            ITrustManager[]? platformTrustManagers = trustManagerFactory?.GetTrustManagers();
            if (platformTrustManagers == null || platformTrustManagers.Length == 0)
            {
                Console.WriteLine("LetsEncryptHostFix: Unexpected default trust managers");
                return Array.Empty<X509Certificate>();
            }

            // Only the first trust manager is read; its accepted issuers are the default trusted
            // certificates.
            var x509TrustManager =
                platformTrustManagers[0].JavaCast<IX509TrustManager>()!;

            // Get hold of the default trust certs
            return x509TrustManager.GetAcceptedIssuers() ??
                   Array.Empty<X509Certificate>();
        }

        public async Task<HttpMessageHandler?> CreateHttpClientHandler()
        {
            var clientHandler = new AndroidMessageHandler();
            {
                // Created only if the handler has no list yet, so any existing entries are kept
                // and added to.
                clientHandler.TrustedCerts ??= new List<Certificate>();

                // fetch and add the default trust certs
                foreach (var trustedCert in GetPlatformTrustedCerts())
                {
                    clientHandler.TrustedCerts.Add(trustedCert);
                }

                // add the new ISRG Root X1 cert
                var newProdCert = await GetNewProdCert();
                if (newProdCert != null)
                {
                    clientHandler.TrustedCerts.Add(newProdCert);
                }
            }

            return clientHandler;
        }
    }
}
