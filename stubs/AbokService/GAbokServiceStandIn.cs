// Stand-in of the ABOK web service: a small SOAP 1.1 server on a loopback address that reads and
// writes the project's own GAbokCommon messages and keeps its data in a folder.
//   loadDavka  keeps the batch and its signatures per (idKlienta, datum, cislo).
//   getProtokol answers a kept batch's protocol. The rule for faulty lines: a non-blank line of the
//              batch is faulty when it has fewer than three fields separated by ';'. The state is
//              ZPRACOVANA without faulty lines, CHYBNA with them.
//   getVypis   answers the statement of idKlienta for datum, from the batches kept for them:
//              souhrnny has a line per batch, podrobny every batch line; its mark (znacka) is the
//              hex SHA-256 digest of the statement.
// An unknown batch or an unreadable request is answered with HTTP 500 and a SOAP fault whose
// faultstring and detail/cnb:chybaSluzby/message give the reason.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Telvovio.Int.Host;
using Telvovio.Int.Interface;
using static Telvovio.Int.Interface.GAbokCommon;

namespace Telvovio.Int.Stubs
{
  public class GAbokServiceStandIn : GSoapListener
  {
    private readonly string m_sDataDir;

    /// <summary>Naslouchá na prefixu (např. http://127.0.0.1:8081/), data drží ve složce.</summary>
    public GAbokServiceStandIn(string prefix, string dataDir) : base(prefix)
    {
      m_sDataDir = Path.GetFullPath(dataDir);
    }

    protected override void Answer(Uri url, XmlElement request, XmlWriter writer)
    {
      if (request == null || request.NamespaceURI != MessageNamespace)
        throw new InvalidDataException("The request has no ABOK message in its body.");
      object oMessage = Answer(request);
      XmlSerializerNamespaces xsnNamespaces = new XmlSerializerNamespaces();
      xsnNamespaces.Add("cnb", MessageNamespace);
      new XmlSerializer(oMessage.GetType(), MessageNamespace).Serialize(writer, oMessage, xsnNamespaces);
    }

    protected override string FaultCode(Exception exception) => "soap:Client";

    protected override void WriteFaultDetail(XmlWriter writer, string reason)
    {
      writer.WriteStartElement("detail");
      writer.WriteStartElement("cnb", "chybaSluzby", MessageNamespace);
      writer.WriteElementString("message", string.Empty, reason);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    private object Answer(XmlElement request)
    {
      switch (request.LocalName)
      {
        case "loadDavka":
          LoadDavkaParam oParam = Read<LoadDavka>(request).loadDavkaParam;
          if (oParam?.davkaId == null || oParam.davka == null) throw new InvalidDataException("loadDavka needs davkaId and davka.");
          string sDir = BatchDir(oParam.davkaId);
          Directory.CreateDirectory(sDir);
          File.WriteAllBytes(Path.Combine(sDir, "davka"), oParam.davka);
          int iPodpisu = 0;
          foreach (var oPodpis in new[] { new { Name = "podpis1", Data = oParam.podpis1 }, new { Name = "podpis2", Data = oParam.podpis2 } })
          {
            string sFile = Path.Combine(sDir, oPodpis.Name);
            if (oPodpis.Data == null) { File.Delete(sFile); continue; }
            File.WriteAllBytes(sFile, oPodpis.Data);
            iPodpisu++;
          }
          return new LoadDavkaResponse { result = string.Format("Batch {0}: {1} lines, {2} bytes, {3} signatures taken.", BatchName(oParam.davkaId), Lines(oParam.davka).Length, oParam.davka.Length, iPodpisu) };
        case "getProtokol":
          DavkaId oDavkaId = Read<GetProtokol>(request).davkaId;
          if (oDavkaId == null) throw new InvalidDataException("getProtokol needs davkaId.");
          string sBatch = Path.Combine(BatchDir(oDavkaId), "davka");
          if (!File.Exists(sBatch)) throw new InvalidDataException("Unknown batch " + BatchName(oDavkaId) + ".");
          string[] asLines = Lines(File.ReadAllBytes(sBatch));
          StringBuilder sbTxt = new StringBuilder(), sbCsv = new StringBuilder("radek;stav;text\n");
          for (int i = 0; i < asLines.Length; i++)
          {
            bool bChyba = IsFaulty(asLines[i]);
            sbTxt.AppendFormat("Line {0}: {1}\n", i + 1, bChyba ? "ERROR fewer than three fields" : "OK");
            sbCsv.AppendFormat("{0};{1};{2}\n", i + 1, bChyba ? "CHYBA" : "OK", asLines[i].Replace(";", ","));
          }
          int iChyb = asLines.Count(IsFaulty);
          sbTxt.Insert(0, string.Format("Protocol of batch {0}: {1} lines, {2} faulty\n", BatchName(oDavkaId), asLines.Length, iChyb));
          return new GetProtokolResponse { protokol = new Protokol { protokoltxt = Encoding.UTF8.GetBytes(sbTxt.ToString()), protokolcsv = Encoding.UTF8.GetBytes(sbCsv.ToString()), stavDavky = State(asLines), pocetChyb = iChyb, pocetChybSpecified = true } };
        case "getVypis":
          VypisId oVypisId = Read<GetVypis>(request).vypisId;
          if (oVypisId == null) throw new InvalidDataException("getVypis needs vypisId.");
          StringBuilder sbVypis = new StringBuilder(string.Format("VYPIS;{0};{1:yyyy-MM-dd};{2}\n", oVypisId.idKlienta, oVypisId.datum, oVypisId.rezim));
          string sDayDir = Path.Combine(m_sDataDir, Safe(oVypisId.idKlienta), oVypisId.datum.ToString("yyyyMMdd"));
          foreach (string sCisloDir in Directory.Exists(sDayDir) ? Directory.GetDirectories(sDayDir).OrderBy(d => int.Parse(Path.GetFileName(d))) : Enumerable.Empty<string>())
          {
            string[] asDavka = Lines(File.ReadAllBytes(Path.Combine(sCisloDir, "davka")));
            string sCislo = Path.GetFileName(sCisloDir);
            if (oVypisId.rezim == rezimType.souhrnny)
              sbVypis.AppendFormat("{0};{1};{2};{3}\n", sCislo, asDavka.Length, asDavka.Count(IsFaulty), State(asDavka));
            else
              foreach (string sLine in asDavka) sbVypis.AppendFormat("{0};{1}\n", sCislo, sLine);
          }
          byte[] abVypis = Encoding.UTF8.GetBytes(sbVypis.ToString());
          string sZnacka;
          using (SHA256 oSha = SHA256.Create()) sZnacka = string.Concat(oSha.ComputeHash(abVypis).Select(b => b.ToString("x2")));
          return new GetVypisResponse { vypis = new Vypis { vypis = abVypis, znacka = Encoding.ASCII.GetBytes(sZnacka) } };
        default:
          throw new InvalidDataException("Unknown ABOK method " + request.LocalName + ".");
      }
    }

    private static bool IsFaulty(string line) => line.Split(';').Length < 3;

    private static string State(string[] lines) => lines.Any(IsFaulty) ? "CHYBNA" : "ZPRACOVANA";

    private static string[] Lines(byte[] data) => Encoding.UTF8.GetString(data).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim() != string.Empty).ToArray();

    private static string Safe(string name) => string.Concat((name ?? string.Empty).Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_'));

    private static string BatchName(DavkaId id) => string.Format("{0}/{1:yyyy-MM-dd}/{2}", id.idKlienta, id.datum, id.cislo);

    private string BatchDir(DavkaId id) => Path.Combine(m_sDataDir, Safe(id.idKlienta), id.datum.ToString("yyyyMMdd"), id.cislo.ToString());

    private static T Read<T>(XmlElement element)
    {
      try
      {
        return (T)new XmlSerializer(typeof(T), MessageNamespace).Deserialize(new XmlNodeReader(element));
      }
      catch (InvalidOperationException ex)
      {
        throw new InvalidDataException("The request " + element.LocalName + " is not readable: " + (ex.InnerException ?? ex).Message);
      }
    }

    /// <summary>Spuštění: &lt;port&gt; &lt;datová složka&gt;; běží do Enter nebo konce vstupu.</summary>
    public static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.Error.WriteLine("Usage: Telvovio.AbokService.exe <port> <data folder>");
        return 2;
      }
      using (GAbokServiceStandIn oService = new GAbokServiceStandIn("http://127.0.0.1:" + int.Parse(args[0]) + "/", args[1]))
      {
        oService.Start();
        Console.WriteLine("ABOK stand-in on http://127.0.0.1:" + args[0] + "/");
        if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
      }
      return 0;
    }
  }
}
