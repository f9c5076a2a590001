/*
 * Drives GBankGateway's statement, balance and payment jobs, and GInventarizuj's import and
 * export, through services registered in GServiceCatalog. Each test gets a fresh temporary folder
 * holding a ledger.json with two accounts. Its constructor registers GBankGatewayStandIn over that
 * ledger and GInventarizujStandIn before any job runs. Jobs read their request from a JSON input
 * file and write their results, or a problem description, as files into the output folder given.
 * The tests therefore check files such as Balance.json, Pay.json or Statement.json rather than
 * return values.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Server;
using Telvovio.Support.ExtData;
using Xunit;

namespace Telvovio.Int.Tests
{
  /// <summary>Bank gateway and inventory jobs on the stand-ins, registered as the host does.</summary>
  public class GBankGatewayTests
  {
    /// <summary>
    /// xUnit builds a class instance for each test, so each test gets its own folder and never sees
    /// another test's outputs.
    /// </summary>
    private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bank-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly GBankGateway m_oGateway = new GBankGateway();

    public GBankGatewayTests()
    {
      // Account 1001/0100 opens at 1000 and has movements on three consecutive days. The second
      // account has no movements and its own currency.
      File.WriteAllText(Path.Combine(m_sDir, "ledger.json"), @"{""Accounts"": [
        {""Account"": ""1001/0100"", ""Currency"": ""CZK"", ""OpeningBalance"": 1000, ""Movements"": [
          {""Date"": ""2026-12-01"", ""Amount"": -100.5, ""CounterAccount"": ""2002/0300"", ""Note"": ""rent""},
          {""Date"": ""2026-12-02"", ""Amount"": 500, ""CounterAccount"": ""4004/0100"", ""Note"": ""invoice""},
          {""Date"": ""2026-12-03"", ""Amount"": -1, ""CounterAccount"": """", ""Note"": ""fee""}]},
        {""Account"": ""2002/0300"", ""Currency"": ""EUR"", ""OpeningBalance"": 50, ""Movements"": []}]}");
      // The catalog is static, so the tests rely on the newest registration being the one used.
      // This registration therefore supersedes a GStreamsGateway left by an earlier test. The last
      // argument is the address that the browser url for authorizing a batch starts with.
      GServiceCatalog.Register<IGKonektorBankGateway>(new GBankGatewayStandIn(Path.Combine(m_sDir, "ledger.json"), Path.Combine(m_sDir, "batches"), "http://127.0.0.1:8095/authorize"));
      GServiceCatalog.Register<IGInventarizuj>(new GInventarizujStandIn(Path.Combine(m_sDir, "inventory.json")));
    }

    /// <summary>
    /// Each input gets its own file name, so a test can keep several inputs at once.
    /// </summary>
    private string Input(string json)
    {
      string sFile = Path.Combine(m_sDir, Guid.NewGuid().ToString("N") + ".json");
      File.WriteAllText(sFile, json);
      return sFile;
    }

    private JObject Output(string name) => JObject.Parse(File.ReadAllText(Path.Combine(m_sDir, name)));

    [Fact]
    public void StatementsOfTwoDaysAndOfOneDay()
    {
      // The trailing slash matters because the tests build file paths by plain concatenation onto
      // sOut.
      string sOut = Directory.CreateDirectory(Path.Combine(m_sDir, "out")).FullName + "/";
      m_oGateway.GetAccountStatements("OAP", Input(@"{""Account"": ""1001/0100"", ""DatOd"": ""2026-12-01"", ""DatDo"": ""2026-12-03"", ""Format"": ""csv""}"), "", sOut);
      // A range over three days yields files for the first two days only, so DatDo itself isn't
      // covered. Each file is named by the account, with / turned into -, and the day as yyyyMMdd.
      Assert.Equal(new[] { "1001-0100_20261201.csv", "1001-0100_20261202.csv" }, Directory.GetFiles(sOut).Select(Path.GetFileName).OrderBy(f => f));
      Assert.Contains("2026-12-02;500;CZK;4004/0100;invoice", File.ReadAllText(sOut + "1001-0100_20261202.csv"));
      // DatOd equal to DatDo covers that day.
      string sDay = Directory.CreateDirectory(Path.Combine(m_sDir, "day")).FullName + "/";
      m_oGateway.GetAccountStatements("OAP", Input(@"{""Account"": ""1001/0100"", ""DatOd"": ""2026-12-03"", ""DatDo"": ""2026-12-03"", ""Format"": ""csv""}"), "", sDay);
      Assert.Equal(new[] { "1001-0100_20261203.csv" }, Directory.GetFiles(sDay).Select(Path.GetFileName));
    }

    [Fact]
    public void BalanceAndCapabilities()
    {
      // The balance at Datum includes that day's movements: 1000 − 100.5 + 500 = 1399.5. The later
      // fee of −1 is left out.
      m_oGateway.GetAccountBalance("OAP", Input(@"{""Account"": ""1001/0100"", ""Datum"": ""2026-12-02""}"), "", m_sDir);
      Assert.Equal(1399.5m, (decimal)Output("Balance.json")["Balance"]);
      m_oGateway.PayCapabilities("OAP", Input("{}"), "", m_sDir);
      // The answer lists one entry per ledger currency, in ledger order.
      Assert.Equal(new[] { "CZK", "EUR" }, Output("Pay.json")["Currencies"].Select(c => (string)c));
    }

    [Fact]
    public void PayBatchIsCreatedAuthorizedAndAsked()
    {
      // Every pay job overwrites Pay.json. The BatchId is therefore read right after the batch is
      // created and kept in its own input file.
      m_oGateway.CreatePayBatch("OAP", Input(@"{""Account"": ""1001/0100"", ""Payments"": [{""CounterAccount"": ""2002/0300"", ""Amount"": 10}]}"), "", m_sDir);
      string sBatch = Input(@"{""BatchId"": """ + (string)Output("Pay.json")["BatchId"] + @"""}");
      string sBrowserUrl;
      // The browser url joins the authorize address from the constructor with the batch id and the
      // back url. The back url is percent-encoded as a query value.
      m_oGateway.AuthorizePayBatch("OAP", sBatch, "", m_sDir, new Uri("http://127.0.0.1:9000/back"), out sBrowserUrl);
      Assert.StartsWith("http://127.0.0.1:8095/authorize?batch=B", sBrowserUrl);
      Assert.EndsWith("&redirect=http%3A%2F%2F127.0.0.1%3A9000%2Fback", sBrowserUrl);
      m_oGateway.StatusPayBatch("OAP", sBatch, "", m_sDir);
      // After the authorize step, a status request reports the batch as AUTHORIZING.
      Assert.Equal("AUTHORIZING", (string)Output("Pay.json")["State"]);
    }

    [Fact]
    public void GatewayProblemIsWrittenAsJson()
    {
      // One input serves all three jobs, since both the account 9999/0100 and the batch B1 are
      // unknown.
      string sUnknown = Input(@"{""Account"": ""9999/0100"", ""BatchId"": ""B1"", ""DatOd"": ""2026-12-01"", ""DatDo"": ""2026-12-02"", ""Format"": ""csv""}");
      m_oGateway.GetAccountStatements("OAP", sUnknown, "", m_sDir);
      // Problems aren't thrown. They are written as JSON, with Status and Title fields, into the
      // file the job would have produced.
      Assert.Equal(404, (int)Output("Statement.json")["Status"]);
      m_oGateway.GetAccountBalance("OAP", sUnknown, "", m_sDir);
      Assert.Equal("Unknown account", (string)Output("Balance.json")["Title"]);
      // sBrowserUrl is preset to a non-null value, so the check below proves the job sets it to
      // null on failure.
      string sBrowserUrl = "";
      m_oGateway.AuthorizePayBatch("OAP", sUnknown, "", m_sDir, new Uri("http://127.0.0.1:9000/back"), out sBrowserUrl);
      Assert.Null(sBrowserUrl);
      Assert.Equal("Unknown batch", (string)Output("Pay.json")["Title"]);
    }

    /// <summary>A gateway answering a one-byte stream for each short name given.</summary>
    private class GStreamsGateway : GBankGatewayStandIn, IGKonektorBankGateway
    {
      private readonly string[] m_asNames;
      /// <summary>
      /// The base gets null for its ledger, batch folder and authorize address.
      /// </summary>
      public GStreamsGateway(params string[] names) : base(null, null, null) { m_asNames = names; }
      /// <summary>
      /// Re-implementing the interface method explicitly replaces only Statement for calls made
      /// through IGKonektorBankGateway. Stream i carries the single byte i, so each file can be
      /// matched to its stream.
      /// </summary>
      GBankGatewayStatementResponse IGKonektorBankGateway.Statement(GBankGatewayStatementRequest request)
      {
        GBankGatewayStatementResponse oResponse = new GBankGatewayStatementResponse();
        for (int i = 0; i < m_asNames.Length; i++) oResponse.Streams.Add(new GBankGatewayStream(m_asNames[i], new[] { (byte)i }));
        return oResponse;
      }
    }

    [Fact]
    public void StreamNameOutsideTheOutputFolderIsRefused()
    {
      // The name climbs out of sOut into the test folder. The job must refuse it with
      // InvalidDataException and must not write the file there.
      GServiceCatalog.Register<IGKonektorBankGateway>(new GStreamsGateway("../escaped.csv"));
      string sOut = Directory.CreateDirectory(Path.Combine(m_sDir, "in")).FullName + "/";
      Assert.Throws<InvalidDataException>(() => m_oGateway.GetAccountStatements("OAP", Input(@"{""DatOd"": ""2026-12-01"", ""DatDo"": ""2026-12-02""}"), "", sOut));
      Assert.False(File.Exists(Path.Combine(m_sDir, "escaped.csv")));
    }

    [Fact]
    public void StreamsWithoutANameGetNumberedFilesInTheOutputFolder()
    {
      GServiceCatalog.Register<IGKonektorBankGateway>(new GStreamsGateway(null, null));
      string sOut = Directory.CreateDirectory(Path.Combine(m_sDir, "unnamed")).FullName + "/";
      m_oGateway.GetAccountStatements("OAP", Input(@"{""Account"": ""1001/0100"", ""DatOd"": ""2026-12-01"", ""DatDo"": ""2026-12-03"", ""Format"": ""csv""}"), "", sOut);
      // A nameless stream is named from the request's account, DatOd, DatDo and Format, plus a
      // counter starting at 1. So stream 0 (byte 0) goes to _1 and stream 1 to _2.
      Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(sOut + "1001-0100_20261201_20261203_csv_1"));
      Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(sOut + "1001-0100_20261201_20261203_csv_2"));
    }

    [Fact]
    public void InventoryImportThenExportAndItsRefusals()
    {
      GInventarizuj oInventura = new GInventarizuj();
      // Import takes both items and reports their count as Prevzato.
      oInventura.Import(Input(@"{""Polozky"": [{""Kod"": ""A1"", ""Umisteni"": ""S1"", ""Mnozstvi"": 5}, {""Kod"": ""B2"", ""Umisteni"": ""S2"", ""Mnozstvi"": 3}]}"), Path.Combine(m_sDir, "imp.json"));
      Assert.Equal(2, (int)Output("imp.json")["Prevzato"]);
      // Export filters by Umisteni, and only A1 sits at S1.
      oInventura.Export(Input(@"{""Umisteni"": ""S1""}"), Path.Combine(m_sDir, "exp.json"));
      Assert.Equal("A1", (string)Output("exp.json")["Polozky"].Single()["Kod"]);
      // Refusals come as a GException wrapping another GException, and the inner one carries the
      // ErrorCode compared here.
      Func<Action, int> oCode = a => ((GException)Assert.Throws<GException>(a).InnerException).ErrorCode;
      // A blank input path, an input file that doesn't exist and an output in a missing folder
      // each give their own code.
      Assert.Equal(23200114, oCode(() => oInventura.Export(" ", "x.json")));
      Assert.Equal(23200116, oCode(() => oInventura.Export(Path.Combine(m_sDir, "neni.json"), "x.json")));
      Assert.Equal(23200121, oCode(() => oInventura.Import(Input("{}"), Path.Combine(m_sDir, "neni", "x.json"))));
    }
  }
}
