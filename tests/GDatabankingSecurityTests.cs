/*
 * Checks how GDatabankingSecurity signs, encrypts and decrypts message bytes. Each test builds an
 * instance, calls Initialize and then Login, and disposes it with using. Every job rewrites the
 * byte array it gets by ref. Refusals are GException with a numbered ErrorCode, sometimes on an
 * inner exception.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Telvovio.General;
using Telvovio.Int.Server;
using Telvovio.Security.Service;
using Xunit;

namespace Telvovio.Int.Tests
{
  /// <summary>Token jobs through GDatabankingSecurity on the stand-in of mp_wss_p11.</summary>
  public class GDatabankingSecurityTests
  {
    /// <summary>
    /// Every test goes through this helper, so each message job runs after Initialize and then
    /// Login.
    /// </summary>
    private static GDatabankingSecurity Security()
    {
      GDatabankingSecurity oSecurity = new GDatabankingSecurity();
      oSecurity.Initialize();
      oSecurity.Login();
      return oSecurity;
    }

    /// <summary>A self-signed test certificate (EC P-256, CN=Telvovio Test).</summary>
    private static GCertificate Certificate() => new GCertificate(new X509Certificate2(Convert.FromBase64String(""
      + "MIIBhDCCASugAwIBAgIUAsw377OMmJbFkDfktL3ANxkW+kgwCgYIKoZIzj0EAwIwGDEWMBQGA1UEAwwNVGVsdm92aW8gVGVzdDAe"
      + "Fw0yNjEyMTQwMTQ3MzRaFw0zNjEyMTEwMTQ3MzRaMBgxFjAUBgNVBAMMDVRlbHZvdmlvIFRlc3QwWTATBgcqhkjOPQIBBggqhkjO"
      + "PQMBBwNCAATaBtxB+OoB8Viw2EBAL7xS19ldtFM9U78taDbov5nGii8RE9i7jzI7ZiJgQaw2gVUmufR3nyj2c1k/X+jpZ5DVo1Mw"
      + "UTAdBgNVHQ4EFgQUxDl61T9MuT5orwsw2ut0rJKuwbQwHwYDVR0jBBgwFoAUxDl61T9MuT5orwsw2ut0rJKuwbQwDwYDVR0TAQH/"
      + "BAUwAwEB/zAKBggqhkjOPQQDAgNHADBEAiAxl+aNB3QQc0GXOocXPx9AiBvWOLDVvB8z8dGE9BPgjQIgGZRBi+keF+YUPbkDxdIz"
      + "pfT31okc8a8Qe2Wz8+Wc/3s=")));

    [Fact]
    public void SignMessageAppendsTheSignature()
    {
      byte[] abMessage = Encoding.UTF8.GetBytes("<zprava>ahoj</zprava>");
      using (GDatabankingSecurity oSecurity = Security())
        oSecurity.SignMessage(ref abMessage);
      string sSigned = Encoding.UTF8.GetString(abMessage);
      Assert.StartsWith("<zprava>ahoj</zprava><!--WSS-SIGNATURE:", sSigned);
      Assert.EndsWith("-->", sSigned);
    }

    [Fact]
    public void EncryptThenDecryptGivesTheOriginal()
    {
      byte[] abMessage = Encoding.UTF8.GetBytes("<zprava>tajne</zprava>");
      using (GDatabankingSecurity oSecurity = Security())
      {
        oSecurity.EncryptMessage(Certificate(), ref abMessage);
        // The comparison skips the first 16 bytes and requires the rest to differ from the plain
        // text.
        Assert.NotEqual("<zprava>tajne</zprava>", Encoding.UTF8.GetString(abMessage, 16, abMessage.Length - 16));
        oSecurity.DecryptMessage(ref abMessage);
      }
      // Decrypting with the same logged-in instance restores the exact original bytes.
      Assert.Equal("<zprava>tajne</zprava>", Encoding.UTF8.GetString(abMessage));
    }

    [Fact]
    public void DecryptOfPlainBytesAndEncryptWithoutCertificateAreRefused()
    {
      byte[] abMessage = Encoding.UTF8.GetBytes("plain");
      using (GDatabankingSecurity oSecurity = Security())
      {
        GException oError = Assert.Throws<GException>(() => oSecurity.DecryptMessage(ref abMessage));
        Assert.Equal(23200079, oError.ErrorCode);
        // The message joins two sentences with Environment.NewLine, so the check holds on any
        // platform.
        Assert.Contains("The data is not an encrypted message." + Environment.NewLine + "The message has no WSSENC1 header.", oError.LongMessage);
        oError = Assert.Throws<GException>(() => oSecurity.EncryptMessage(null, ref abMessage));
        // A null certificate is refused through a wrapped exception: the outer GException holds
        // the inner one that carries the code.
        Assert.Equal(23200080, ((GException)oError.InnerException).ErrorCode);
      }
    }
  }
}
