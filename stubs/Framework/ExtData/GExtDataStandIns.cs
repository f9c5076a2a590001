// Plain stand-ins of the services behind the ExtData connectors, for the host to register in the
// service catalog: the bank gateway works on a JSON ledger file and keeps payment batches in a data
// folder; the inventory service keeps the counted items in a JSON data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Telvovio.General;

namespace Telvovio.Support.ExtData
{
  /// <summary>
  /// Brána banky nad knihou účtů: {"Accounts": [{"Account", "Currency", "OpeningBalance",
  /// "Movements": [{"Date", "Amount", "CounterAccount", "Note"}]}]}.
  /// </summary>
  public class GBankGatewayStandIn : IGKonektorBankGateway
  {
    #region Ledger
    public class GLedger { public List<GLedgerAccount> Accounts { get; set; } = new List<GLedgerAccount>(); }
    public class GLedgerAccount
    {
      public string Account { get; set; }
      public string Currency { get; set; }
      public decimal OpeningBalance { get; set; }
      public List<GLedgerMovement> Movements { get; set; } = new List<GLedgerMovement>();
    }
    public class GLedgerMovement
    {
      public DateTime Date { get; set; }
      public decimal Amount { get; set; }
      public string CounterAccount { get; set; }
      public string Note { get; set; }
    }
    private class GBatch
    {
      public string BatchId { get; set; }
      public string Account { get; set; }
      public string State { get; set; }
      public List<GBankGatewayPayment> Payments { get; set; }
    }
    #endregion Ledger

    private readonly string m_sLedgerFile, m_sDataDir, m_sAuthorizeUrl;

    /// <param name="ledgerFile">Kniha účtů.</param>
    /// <param name="dataDir">Složka dávek plateb.</param>
    /// <param name="authorizeUrl">Adresa autorizace v prohlížeči.</param>
    public GBankGatewayStandIn(string ledgerFile, string dataDir, string authorizeUrl)
    {
      m_sLedgerFile = ledgerFile;
      m_sDataDir = dataDir;
      m_sAuthorizeUrl = authorizeUrl;
    }

    private static GExternalApiException Problem(int status, string title, string detail) => new GExternalApiException(new GExternalApiProblem { Status = status, Title = title, Detail = detail });

    private GLedger Ledger() => JsonConvert.DeserializeObject<GLedger>(File.ReadAllText(m_sLedgerFile));

    private GLedgerAccount Account(GBankGatewayRequest request)
    {
      GLedger oLedger = Ledger();
      string sAccount = request.Account?.BaseValueTrimmed;
      return oLedger.Accounts.FirstOrDefault(a => a.Account == sAccount) ?? throw Problem(404, "Unknown account", "Account " + sAccount + " is not in the ledger.");
    }

    public GBankGatewayStatementResponse Statement(GBankGatewayStatementRequest request)
    {
      GLedgerAccount oAccount = Account(request);
      if (!string.Equals(request.Format?.BaseValueTrimmed, "csv", StringComparison.OrdinalIgnoreCase))
        throw Problem(400, "Unsupported format", "Format " + request.Format?.Value + " is not supported; csv is.");
      GBankGatewayStatementResponse oResponse = new GBankGatewayStatementResponse();
      foreach (var oDay in oAccount.Movements.Where(m => m.Date >= request.DatOd && m.Date < request.DatDo).GroupBy(m => m.Date.Date).OrderBy(g => g.Key))
      {
        StringBuilder sbCsv = new StringBuilder("datum;castka;mena;protiucet;poznamka\n");
        foreach (GLedgerMovement oMovement in oDay)
          sbCsv.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd};{1};{2};{3};{4}\n", oMovement.Date, oMovement.Amount, oAccount.Currency, oMovement.CounterAccount, oMovement.Note);
        string sName = string.Concat(oAccount.Account.Select(c => char.IsLetterOrDigit(c) ? c : '-')) + "_" + oDay.Key.ToString("yyyyMMdd") + ".csv";
        oResponse.Streams.Add(new GBankGatewayStream(sName, Encoding.UTF8.GetBytes(sbCsv.ToString())));
      }
      return oResponse;
    }

    /// <summary>Zůstatek na konci dne Datum.</summary>
    public GBankGatewayAccountBalanceResponse AccountBalance(GBankGatewayAccountBalanceRequest request)
    {
      GLedgerAccount oAccount = Account(request);
      return new GBankGatewayAccountBalanceResponse
      {
        Account = oAccount.Account,
        Datum = request.Datum,
        Currency = oAccount.Currency,
        Balance = oAccount.OpeningBalance + oAccount.Movements.Where(m => m.Date < request.Datum.Date.AddDays(1)).Sum(m => m.Amount)
      };
    }

    public GBankGatewayPaymentResponse CreatePayBatch(GBankGatewayPaymentRequest request)
    {
      GLedgerAccount oAccount = Account(request);
      Directory.CreateDirectory(m_sDataDir);
      GBatch oBatch = new GBatch { BatchId = "B" + DateTime.Now.ToString("yyyyMMddHHmmssfff"), Account = oAccount.Account, State = "CREATED", Payments = request.Payments };
      Save(oBatch);
      return new GBankGatewayPaymentResponse { BatchId = oBatch.BatchId, State = oBatch.State };
    }

    public GBankGatewayPaymentResponse AuthorizePayBatch(GBankGatewayPaymentRequest request)
    {
      GBatch oBatch = Batch(request);
      oBatch.State = "AUTHORIZING";
      Save(oBatch);
      string sUrl = m_sAuthorizeUrl + "?batch=" + Uri.EscapeDataString(oBatch.BatchId) + "&redirect=" + Uri.EscapeDataString(request.RedirectUrl?.BaseValueTrimmed ?? string.Empty);
      return new GBankGatewayPaymentResponse { BatchId = oBatch.BatchId, State = oBatch.State, BrowserUrl = sUrl };
    }

    public GBankGatewayPaymentResponse StatusPayBatch(GBankGatewayPaymentRequest request)
    {
      GBatch oBatch = Batch(request);
      return new GBankGatewayPaymentResponse { BatchId = oBatch.BatchId, State = oBatch.State };
    }

    public GBankGatewayPayCapabilitiesResponse PayCapabilities(GBankGatewayPayCapabilitiesRequest request)
    {
      GLedger oLedger = Ledger();
      return new GBankGatewayPayCapabilitiesResponse
      {
        Accounts = oLedger.Accounts.Select(a => a.Account).ToList(),
        Currencies = oLedger.Accounts.Select(a => a.Currency).Distinct().ToList(),
        StatementFormats = new List<string> { "csv" },
        BatchPayments = true
      };
    }

    private string BatchFile(string batchId) => Path.Combine(m_sDataDir, string.Concat(batchId.Where(char.IsLetterOrDigit)) + ".json");

    private void Save(GBatch batch) => File.WriteAllText(BatchFile(batch.BatchId), JsonConvert.SerializeObject(batch));

    private GBatch Batch(GBankGatewayPaymentRequest request)
    {
      string sFile = BatchFile(request.BatchId?.BaseValueTrimmed ?? string.Empty);
      if (!File.Exists(sFile)) throw Problem(404, "Unknown batch", "Batch " + request.BatchId?.Value + " does not exist.");
      return JsonConvert.DeserializeObject<GBatch>(File.ReadAllText(sFile));
    }
  }

  /// <summary>Inventura nad datovým souborem se sečtenými položkami.</summary>
  public class GInventarizujStandIn : IGInventarizuj
  {
    private readonly string m_sDataFile;

    public GInventarizujStandIn(string dataFile) { m_sDataFile = dataFile; }

    private List<GInventarizujPolozka> Polozky() => File.Exists(m_sDataFile)
      ? JsonConvert.DeserializeObject<List<GInventarizujPolozka>>(File.ReadAllText(m_sDataFile)) ?? new List<GInventarizujPolozka>()
      : new List<GInventarizujPolozka>();

    /// <summary>Položky umístění z požadavku, bez umístění všechny.</summary>
    public GInventarizujExportResponse Export(GInventarizujExportRequest request)
    {
      string sUmisteni = request?.Umisteni;
      return new GInventarizujExportResponse { Polozky = Polozky().Where(p => string.IsNullOrEmpty(sUmisteni) || p.Umisteni == sUmisteni).ToList() };
    }

    /// <summary>Uloží sečtené položky; položka se stejným kódem a umístěním se nahradí.</summary>
    public GInventarizujImportResponse Import(GInventarizujImportRequest request)
    {
      List<GInventarizujPolozka> oPolozky = Polozky();
      List<GInventarizujPolozka> oNove = request?.Polozky ?? new List<GInventarizujPolozka>();
      oPolozky.RemoveAll(p => oNove.Any(n => n.Kod == p.Kod && n.Umisteni == p.Umisteni));
      oPolozky.AddRange(oNove);
      File.WriteAllText(m_sDataFile, JsonConvert.SerializeObject(oPolozky, Formatting.Indented));
      return new GInventarizujImportResponse { Prevzato = oNove.Count };
    }
  }
}
