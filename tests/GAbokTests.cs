/*
 * Runs the IGAbok client GAbok end to end over HTTP against a GAbokServiceStandIn and a GAibRelay,
 * which GAbokFixture starts on loopback ports and shares across the class. Each test first loads a
 * batch with LoadDavka; the service keeps it under the fixture's data folder. The test then asks
 * for that batch's protocol or statement, either directly or through the relay. It checks the
 * returned text, the files written and the traces put in a debug folder. Failures are expected as
 * GException, whose LongMessage carries the numbered message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Telvovio.General;
using Telvovio.Int.Host;
using Telvovio.Int.Interface;
using Telvovio.Int.Server;
using Telvovio.Int.Stubs;
using Xunit;

namespace Telvovio.Int.Tests
{
  /// <summary>The ABOK stand-in and the AIB relay on free loopback ports.</summary>
  public sealed class GAbokFixture : IDisposable
  {
    /// <summary>
    /// A new Guid makes the folder unique per fixture, so runs don't see each other's batches,
    /// traces or output files.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "abok-" + Guid.NewGuid().ToString("N"));
    public readonly string Url, AibUrl;
    private readonly GAbokServiceStandIn m_oService;
    private readonly GAibRelay m_oRelay;

    /// <summary>
    /// Both listeners start here, before any test of the class runs, and the service keeps loaded
    /// batches under Dir/data.
    /// </summary>
    public GAbokFixture()
    {
      Directory.CreateDirectory(Dir);
      Url = "http://127.0.0.1:" + FreePort() + "/";
      AibUrl = "http://127.0.0.1:" + FreePort() + "/aib/";
      (m_oService = new GAbokServiceStandIn(Url, Path.Combine(Dir, "data"))).Start();
      (m_oRelay = new GAibRelay(AibUrl)).Start();
    }

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused port. The port is read back and
    /// released, so the service or relay can then take it.
    /// </summary>
    public static int FreePort()
    {
      TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
      oListener.Start();
      int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
      oListener.Stop();
      return iPort;
    }

    public void Dispose()
    {
      m_oService.Dispose();
      m_oRelay.Dispose();
    }
  }

  /// <summary>
  /// Tests of the VAS collection don't run in parallel with one another. xUnit builds one
  /// GAbokFixture for this class and disposes it after the last test.
  /// </summary>
  [Collection("VAS")]
  public class GAbokTests : IClassFixture<GAbokFixture>
  {
    private readonly GAbokFixture m_oFixture;
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own GAbok.
    /// </summary>
    private readonly IGAbok m_oAbok = new GAbok();
    private static readonly DateTime m_dDatum = new DateTime(2026, 12, 14);

    public GAbokTests(GAbokFixture fixture) { m_oFixture = fixture; }

    /// <summary>
    /// Given text, the file is written or overwritten first. Without it, only the path is returned
    /// for the client to write into.
    /// </summary>
    private string FilePath(string name, string text = null)
    {
      string sPath = Path.Combine(m_oFixture.Dir, name);
      if (text != null) File.WriteAllText(sPath, text);
      return sPath;
    }

    /// <summary>
    /// The batch always has the same three lines, and the last one, bad, is the one the service
    /// reports as an error. An empty podpis2 is passed as a single space, which is a blank path for
    /// the second signature.
    /// </summary>
    private string Load(string idKlienta, int cislo, string podpis2 = "p2")
    {
      string sResult;
      m_oAbok.LoadDavka(m_oFixture.Url, "", "", "", "", "", "", idKlienta, m_dDatum, cislo, FilePath("davka", "H;1;2\nP;100;CZK\nbad\n"),
        FilePath("p1", "sig1"), podpis2 == "" ? " " : FilePath(podpis2, "sig2"), out sResult);
      return sResult;
    }

    [Fact]
    public void LoadDavkaThenGetProtokolDirectAndRelayed()
    {
      // The counts come from the batch file: H;1;2 (6 bytes with its newline), P;100;CZK (10) and
      // bad (4) make 3 lines and 20 bytes. The two signature files make the 2 signatures.
      Assert.Equal("Batch K1/2026-12-14/1: 3 lines, 20 bytes, 2 signatures taken.", Load("K1", 1));
      string sStav;
      int iChyb;
      // This is the direct call, with an empty relay url. The protocol comes back as a text file,
      // a CSV file, the state and the error count. The third batch line, bad, is the one error.
      m_oAbok.GetProtokol(m_oFixture.Url, "", "", "", "", "", "", "K1", m_dDatum, 1, FilePath("p.txt"), FilePath("p.csv"), out sStav, out iChyb);
      Assert.Equal("CHYBNA", sStav);
      Assert.Equal(1, iChyb);
      Assert.Contains("3;CHYBA;bad", File.ReadAllText(FilePath("p.csv")));
      // The relay's url is given without the cnb/cnb.asmx suffix.
      m_oAbok.GetProtokol(m_oFixture.Url, "", m_oFixture.AibUrl.TrimEnd('/'), "", "", "", "", "K1", m_dDatum, 1, FilePath("r.txt"), FilePath("r.csv"), out sStav, out iChyb);
      // The relayed call must give byte for byte the same protocol files as the direct call.
      Assert.Equal(File.ReadAllText(FilePath("p.txt")), File.ReadAllText(FilePath("r.txt")));
      Assert.Equal(File.ReadAllText(FilePath("p.csv")), File.ReadAllText(FilePath("r.csv")));
      Assert.Equal(1, iChyb);
      // A later call with a blank relay url on the same instance goes to the service directly.
      string sDebug = Directory.CreateDirectory(FilePath("dbg1")).FullName;
      m_oAbok.GetProtokol(m_oFixture.Url, "", " ", "", "", "", sDebug, "K1", m_dDatum, 1, FilePath("d.txt"), FilePath("d.csv"), out sStav, out iChyb);
      // A whitespace relay url counts as none, even after a relayed call on the same instance. So
      // the single traced request is the plain one, not wrapped in invokeAbokWebService.
      Assert.DoesNotContain("invokeAbokWebService", File.ReadAllText(Directory.GetFiles(sDebug, "*.Request.xml").Single()));
    }

    [Fact]
    public void RelaySideCallGoesThroughTheGivenProxy()
    {
      // Batch K6 must exist for the protocol asked below to come back CHYBNA.
      Load("K6", 1);
      // Only the proxy reaches the host abok.invalid: it is a stand-in on every address of its port.
      int iPort = GAbokFixture.FreePort();
      // Listening on every address of the port lets the proxied request, which names abok.invalid,
      // reach this service through 127.0.0.1. The .invalid domain never resolves, so a direct
      // connection could not get here.
      using (GAbokServiceStandIn oService = new GAbokServiceStandIn("http://*:" + iPort + "/", Path.Combine(m_oFixture.Dir, "data")))
      {
        oService.Start();
        XmlDocument xmlRequest = new XmlDocument();
        xmlRequest.LoadXml("<getProtokol xmlns='" + GAbokCommon.MessageNamespace + "'><davkaId><idKlienta>K6</idKlienta><datum>2026-12-14</datum><cislo>1</cislo></davkaId></getProtokol>");
        // The call returns the answer element itself, getProtokolResponse, with no envelope around
        // it.
        XmlElement xeAnswer = new GAbok().InvokeAbokWebServiceAIB("http://abok.invalid:" + iPort + "/", "", null, xmlRequest.DocumentElement, ServicePointManager.SecurityProtocol, new GHTTPProxy("http://127.0.0.1:" + iPort + "/"));
        Assert.Equal("getProtokolResponse", xeAnswer.LocalName);
        Assert.Contains("CHYBNA", xeAnswer.InnerText);
      }
    }

    [Fact]
    public void GetVypisWritesStatementAndItsMarkWithRezimIgnoringCase()
    {
      Load("K2", 1);
      Load("K2", 2);
      // SOUHRNNY is given in capitals and comes back in the header as souhrnny. Each loaded batch
      // adds a row: its number, 3 lines, 1 error and the state CHYBNA.
      m_oAbok.GetVypis(m_oFixture.Url, "", "", "", "", "", "", "K2", m_dDatum, "SOUHRNNY", FilePath("v.txt"), FilePath("z.txt"));
      byte[] abVypis = File.ReadAllBytes(FilePath("v.txt"));
      Assert.Equal("VYPIS;K2;2026-12-14;souhrnny\n1;3;1;CHYBNA\n2;3;1;CHYBNA\n", Encoding.UTF8.GetString(abVypis));
      // The mark file holds only the SHA-256 of the statement's exact bytes, written as lowercase
      // hex with two digits per byte.
      using (SHA256 oSha = SHA256.Create())
        Assert.Equal(string.Concat(oSha.ComputeHash(abVypis).Select(b => b.ToString("x2"))), File.ReadAllText(FilePath("z.txt")));
    }

    [Fact]
    public void FaultIsTracedAndCarriesItsMessageAndDetailElement()
    {
      string sDebug = Directory.CreateDirectory(FilePath("dbg")).FullName;
      Load("K3", 1);
      string sStav;
      int iChyb;
      // Batch 5 was never loaded, so the service answers with a fault. Both its message and the
      // name of its detail element end up in LongMessage.
      GException oError = Assert.Throws<GException>(() => m_oAbok.GetProtokol(m_oFixture.Url, "", "", "", "", "", sDebug, "K3", m_dDatum, 5, FilePath("x.txt"), FilePath("x.csv"), out sStav, out iChyb));
      Assert.Contains("Unknown batch K3/2026-12-14/5.", oError.LongMessage);
      Assert.Contains("chybaSluzby", oError.LongMessage);
      m_oAbok.GetProtokol(m_oFixture.Url, "", "", "", "", "", sDebug, "K3", m_dDatum, 1, FilePath("x.txt"), FilePath("x.csv"), out sStav, out iChyb);
      // Both calls trace into the same folder. Each call writes its request, the failed call adds
      // a Fault file and the successful one a Response file.
      string[] asTraces = Directory.GetFiles(sDebug).Select(Path.GetFileName).ToArray();
      Assert.Equal(2, asTraces.Count(f => f.EndsWith(".Request.xml")));
      Assert.Single(asTraces, f => f.EndsWith(".Response.xml"));
      Assert.Single(asTraces, f => f.EndsWith(".Fault.xml"));
    }

    [Fact]
    public void RefusesBlankUrlMissingDebugDirAndUnknownCertificate()
    {
      string sResult;
      // Each refusal is identified by the number that opens LongMessage: a blank url, a debug
      // folder that doesn't exist, and a thumbprint (the second argument) found in no store.
      Assert.Contains("23200083: ", Assert.Throws<GException>(() => m_oAbok.LoadDavka(" ", "", "", "", "", "", "", "K4", m_dDatum, 1, "", "", "", out sResult)).LongMessage);
      Assert.Contains("23200084: ", Assert.Throws<GException>(() => m_oAbok.LoadDavka(m_oFixture.Url, "", "", "", "", "", FilePath("neni"), "K4", m_dDatum, 1, "", "", "", out sResult)).LongMessage);
      Assert.Contains("23200105: ", Assert.Throws<GException>(() => m_oAbok.GetVypis(m_oFixture.Url, "00FF00FF", "", "", "", "", "", "K4", m_dDatum, "podrobny", FilePath("v4"), FilePath("z4"))).LongMessage);
    }

    [Fact]
    public void BlankSignaturePathLeavesThatPartOut()
    {
      // With the second signature path blank, only one signature is counted.
      Assert.EndsWith("1 signatures taken.", Load("K5", 1, ""));
    }
  }
}
