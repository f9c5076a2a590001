// Stand-in of the vendor external data layer (Telvovio.Support.ExtData): the connector interfaces
// of the bank gateway and of the inventory service, their request and response types, the
// gateway's problem exception and the JSON serializer (Newtonsoft.Json; a GString is a plain string).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Telvovio.General;

namespace Telvovio.Support.ExtData
{
  #region Bank gateway
  public interface IGKonektorBankGateway
  {
    GBankGatewayStatementResponse Statement(GBankGatewayStatementRequest request);
    GBankGatewayAccountBalanceResponse AccountBalance(GBankGatewayAccountBalanceRequest request);
    GBankGatewayPaymentResponse CreatePayBatch(GBankGatewayPaymentRequest request);
    GBankGatewayPaymentResponse AuthorizePayBatch(GBankGatewayPaymentRequest request);
    GBankGatewayPaymentResponse StatusPayBatch(GBankGatewayPaymentRequest request);
    GBankGatewayPayCapabilitiesResponse PayCapabilities(GBankGatewayPayCapabilitiesRequest request);
  }

  public abstract class GBankGatewayRequest
  {
    public GString IxsOap { get; set; }
    public GString Account { get; set; }
  }

  public class GBankGatewayStatementRequest : GBankGatewayRequest
  {
    public DateTime DatOd { get; set; }
    public DateTime DatDo { get; set; }
    public GString Format { get; set; }
  }

  /// <summary>Výpisy: jeden proud za každý den s pohyby.</summary>
  public class GBankGatewayStatementResponse
  {
    public GBankGatewayStreams Streams { get; } = new GBankGatewayStreams();
  }

  /// <summary>Pojmenovaný obsah odpovědi.</summary>
  public class GBankGatewayStream
  {
    private readonly byte[] m_abData;
    public GBankGatewayStream(string shortName, byte[] data) { ShortName = shortName; m_abData = data; }
    public string ShortName { get; }
    public Stream GetStream() => new MemoryStream(m_abData, false);
  }

  public class GBankGatewayStreams : List<GBankGatewayStream>, IDisposable
  {
    public void Dispose() => Clear();
  }

  public class GBankGatewayAccountBalanceRequest : GBankGatewayRequest
  {
    public DateTime Datum { get; set; }
  }

  public class GBankGatewayAccountBalanceResponse
  {
    public GString Account { get; set; }
    public DateTime Datum { get; set; }
    public decimal Balance { get; set; }
    public GString Currency { get; set; }
  }

  public class GBankGatewayPayment
  {
    public GString CounterAccount { get; set; }
    public decimal Amount { get; set; }
    public GString Note { get; set; }
  }

  public class GBankGatewayPaymentRequest : GBankGatewayRequest
  {
    public GString BatchId { get; set; }
    public GString RedirectUrl { get; set; }
    public List<GBankGatewayPayment> Payments { get; set; }
  }

  public class GBankGatewayPaymentResponse
  {
    public GString BatchId { get; set; }
    public GString State { get; set; }
    public GString BrowserUrl { get; set; }
  }

  public class GBankGatewayPayCapabilitiesRequest : GBankGatewayRequest { }

  public class GBankGatewayPayCapabilitiesResponse
  {
    public List<string> Accounts { get; set; }
    public List<string> Currencies { get; set; }
    public List<string> StatementFormats { get; set; }
    public bool BatchPayments { get; set; }
  }

  /// <summary>Popis problému, který hlásí brána.</summary>
  public class GExternalApiProblem
  {
    public int Status { get; set; }
    public string Title { get; set; }
    public string Detail { get; set; }
  }

  /// <summary>Chyba rozhraní brány s popisem problému.</summary>
  public class GExternalApiException : GException
  {
    public GExternalApiException(GExternalApiProblem problem)
      : base(90000003, typeof(GExternalApiException).Assembly, problem.Status, problem.Title, problem.Detail)
    {
      Problem = problem;
    }
    public GExternalApiProblem Problem { get; }
  }
  #endregion Bank gateway
  //--------------------------------------------------------------------------------------
  #region Inventory
  public interface IGInventarizuj
  {
    GInventarizujExportResponse Export(GInventarizujExportRequest request);
    GInventarizujImportResponse Import(GInventarizujImportRequest request);
  }

  /// <summary>Sečtená položka inventury.</summary>
  public class GInventarizujPolozka
  {
    public string Kod { get; set; }
    public string Umisteni { get; set; }
    public decimal Mnozstvi { get; set; }
  }

  public class GInventarizujExportRequest
  {
    public string Umisteni { get; set; }
  }

  public class GInventarizujExportResponse
  {
    public List<GInventarizujPolozka> Polozky { get; set; }
  }

  public class GInventarizujImportRequest
  {
    public List<GInventarizujPolozka> Polozky { get; set; }
  }

  public class GInventarizujImportResponse
  {
    public int Prevzato { get; set; }
  }
  #endregion Inventory
  //--------------------------------------------------------------------------------------
  #region Serializer
  /// <summary>JSON přes Newtonsoft.Json.</summary>
  public static class Serializer
  {
    public static object Deserialize(TextReader reader, Type type) => JsonSerializer.CreateDefault().Deserialize(reader, type);
    public static void Serialize(TextWriter writer, object value) => JsonSerializer.Create(new JsonSerializerSettings { Formatting = Formatting.Indented }).Serialize(writer, value);
  }

  /// <summary>GString jako prostý řetězec.</summary>
  public class GStringJsonConverter : JsonConverter<GString>
  {
    public override GString ReadJson(JsonReader reader, Type objectType, GString existingValue, bool hasExistingValue, JsonSerializer serializer)
      => reader.TokenType == JsonToken.Null ? GString.Null : new GString(Convert.ToString(reader.Value));
    public override void WriteJson(JsonWriter writer, GString value, JsonSerializer serializer)
    {
      if (value == null || value.IsNull) writer.WriteNull(); else writer.WriteValue(value.Value);
    }
  }
  #endregion Serializer
}
