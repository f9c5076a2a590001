/*
 * Declares the client interface of the ABOK web service and the XmlSerializer classes for its
 * messages. Each request and response class has an XmlRoot in MessageNamespace, and nested objects
 * serialize as elements named after their fields. AibNamespace is used by the relay for its
 * request children and its wrapper elements. SoapNamespace reuses the databanking constant, so
 * both classes always agree on the envelope namespace.
 */
using System;
using System.Xml.Serialization;

namespace Telvovio.Int.Interface
{
  /// <summary>Rozhraní klienta web služby ABOK.</summary>
  public interface IGAbok
  {
    /// <summary>
    /// All three methods take the same seven connection parameters first, then idKlienta and the
    /// date; the host's commands pass arguments in this order.
    /// </summary>
    void GetProtokol(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, int cislo, string txtPath, string csvPath, out string stavDavky, out int pocetChyb);
    void GetVypis(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, string rezim, string vypisPath, string znackaPath);
    void LoadDavka(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, int cislo, string davkaPath, string podpis1Path, string podpis2Path, out string result);
  }

  /// <summary>Společné prvky databankingu.</summary>
  public static class GDatabankingCommon
  {
    public const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
  }

  /// <summary>
  /// Jmenné prostory a zprávy web služby ABOK. Element zprávy se jmenuje jako její typ s malým
  /// prvním písmenem.
  /// </summary>
  public static class GAbokCommon
  {
    #region Namespaces
    /// <summary>
    /// A const initialised from another const is fixed at compile time, so the two values cannot
    /// drift apart.
    /// </summary>
    public const string SoapNamespace = GDatabankingCommon.SoapNamespace;
    public const string MessageNamespace = "http://www.telvovio.example/abok";
    public const string AibNamespace = "http://www.telvovio.example/";
    #endregion Namespaces
    //--------------------------------------------------------------------------------------
    #region Messages
    public class DavkaId
    {
      public string idKlienta;
      /// <summary>
      /// DataType date serializes as xs:date, so the time of day in datum is not sent.
      /// </summary>
      [XmlElement(DataType = "date")] public DateTime datum;
      public int cislo;
    }

    [XmlRoot("getProtokol", Namespace = MessageNamespace)]
    public class GetProtokol
    {
      public DavkaId davkaId;
    }

    public class Protokol
    {
      /// <summary>
      /// XmlSerializer writes byte arrays as base64 text, and reads them back the same way.
      /// </summary>
      public byte[] protokoltxt;
      public byte[] protokolcsv;
      public string stavDavky;
      public long pocetChyb;
      /// <summary>
      /// XmlSerializer's Specified convention writes pocetChyb only when this flag is true, and
      /// sets it to true when reading a message that contains the element. A sender that leaves the
      /// flag false omits the count entirely.
      /// </summary>
      [XmlIgnore] public bool pocetChybSpecified;
    }

    [XmlRoot("getProtokolResponse", Namespace = MessageNamespace)]
    public class GetProtokolResponse
    {
      public Protokol protokol;
    }

    /// <summary>
    /// Member names are written as they stand, so the XML values are souhrnny and podrobny.
    /// Renaming a member changes the wire format.
    /// </summary>
    public enum rezimType
    {
      souhrnny,
      podrobny
    }

    public class VypisId
    {
      public string idKlienta;
      [XmlElement(DataType = "date")] public DateTime datum;
      public rezimType rezim;
    }

    [XmlRoot("getVypis", Namespace = MessageNamespace)]
    public class GetVypis
    {
      public VypisId vypisId;
    }

    public class Vypis
    {
      public byte[] vypis;
      public byte[] znacka;
    }

    [XmlRoot("getVypisResponse", Namespace = MessageNamespace)]
    public class GetVypisResponse
    {
      public Vypis vypis;
    }

    public class LoadDavkaParam
    {
      public DavkaId davkaId;
      /// <summary>
      /// The batch and its two signatures travel as base64 text; a null signature is left out of
      /// the message.
      /// </summary>
      public byte[] davka;
      public byte[] podpis1;
      public byte[] podpis2;
    }

    [XmlRoot("loadDavka", Namespace = MessageNamespace)]
    public class LoadDavka
    {
      public LoadDavkaParam loadDavkaParam;
    }

    [XmlRoot("loadDavkaResponse", Namespace = MessageNamespace)]
    public class LoadDavkaResponse
    {
      public string result;
    }
    #endregion Messages
  }
}
