// Stand-in of the vendor certificate service (Telvovio.Security.Service) over Mono's X509 stores:
// a certificate is found by its thumbprint in My of CurrentUser, then of LocalMachine.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Telvovio.Security.Service
{
  /// <summary>Certifikát z úložiště.</summary>
  public class GCertificate
  {
    public GCertificate(X509Certificate2 certificate) { X509Cert = certificate; }
    public X509Certificate2 X509Cert { get; }
    public byte[] RawData => X509Cert.RawData;
  }

  /// <summary>Úložiště certifikátů.</summary>
  public class GCertStore
  {
    /// <summary>Certifikát podle otisku z úložišť My uživatele a počítače, nebo null.</summary>
    public GCertificate GetCertByTPrintFromAllStores(string thumbprint)
    {
      string sThumbprint = (thumbprint ?? string.Empty).Replace(" ", string.Empty);
      foreach (StoreLocation eLocation in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
      {
        X509Store oStore = new X509Store(StoreName.My, eLocation);
        try
        {
          oStore.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
          X509Certificate2Collection oFound = oStore.Certificates.Find(X509FindType.FindByThumbprint, sThumbprint, false);
          if (oFound.Count > 0) return new GCertificate(oFound[0]);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
          // The store does not exist yet: nothing is stored there.
        }
        finally
        {
          oStore.Close();
        }
      }
      return null;
    }
  }
}
