// Stand-in of the vendor framework's general helpers (Telvovio.General): enum parsing, file and
// stream copying, string extensions, marker interfaces and the HTTP proxy settings.
using System;
using System.IO;

namespace Telvovio.General
{
  /// <summary>Značka objektů systému.</summary>
  public interface IGObject { }

  /// <summary>Nastavení HTTP proxy: adresa proxy, přes kterou jdou požadavky.</summary>
  public class GHTTPProxy : System.Net.WebProxy
  {
    public GHTTPProxy(string address) : base(address) { }
  }

  public static class GCommon
  {
    /// <summary>Hodnota výčtu podle názvu, nebo <paramref name="defaultValue"/>, když název nesedí.</summary>
    public static T ParseEnum<T>(string value, bool ignoreCase, T defaultValue) where T : struct
    {
      T oResult;
      return (value != null && Enum.TryParse(value.Trim(), ignoreCase, out oResult) && Enum.IsDefined(typeof(T), oResult)) ? oResult : defaultValue;
    }
  }

  /// <summary>Kopírování souborů a proudů; proud, který umí posun, se čte celý od začátku.</summary>
  public static class GIOSupport
  {
    public static void BytesToFile(byte[] data, string fileName, bool overwrite = true)
    {
      using (FileStream oFile = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
        oFile.Write(data, 0, data.Length);
    }

    public static byte[] FileToBytes(string fileName) => File.ReadAllBytes(fileName);

    public static void StreamToFile(Stream stream, string fileName, bool overwrite = true)
    {
      using (FileStream oFile = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
        CopyStream(stream, oFile);
    }

    public static byte[] StreamToBytes(Stream stream)
    {
      using (MemoryStream msData = new MemoryStream())
      {
        CopyStream(stream, msData);
        return msData.ToArray();
      }
    }

    public static Stream BytesToStream(byte[] data) => new MemoryStream(data);

    /// <summary>Zkopíruje celý zdroj; zdroj s posunem od začátku, cíl s posunem se nakonec vrátí na začátek.</summary>
    public static void CopyStream(Stream source, Stream target)
    {
      if (source.CanSeek) source.Position = 0;
      source.CopyTo(target);
      target.Flush();
      if (target.CanSeek) target.Position = 0;
    }
  }

  public static class GStringExtensions
  {
    public static string NotNullTrimmed(this string value) => (value ?? string.Empty).Trim();
    public static string ToLowerFirstLetter(this string value) => string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value.Substring(1);
  }
}

namespace Telvovio.General.GeneratedBy
{
  /// <summary>Značka tříd generovaných generátorem SPE 4.70.</summary>
  public interface GSPGenerator470 { }
}

namespace Telvovio.General.ApplicationInterface
{
  /// <summary>Aplikační logika, kterou vytváří a volá aplikační server.</summary>
  public interface IGAppLogic : IGObject { }
}
