// Stand-in of the vendor framework's exceptions and texts (Telvovio.General): a GException carries
// an error code; its message is the resource text of its text code, formatted with the arguments.
using System;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Telvovio.General
{
  /// <summary>Výjimka s kódem chyby a textem z prostředků sestavení.</summary>
  public class GException : Exception
  {
    #region Konstruktory
    public GException(int code, params object[] args) : this(code, code, null, null, args) { }
    public GException(int code, int textCode, params object[] args) : this(code, textCode, null, null, args) { }
    public GException(int code, Assembly assembly, params object[] args) : this(code, code, assembly, null, args) { }
    public GException(int code, Assembly assembly, Exception innerException, params object[] args) : this(code, code, assembly, innerException, args) { }
    public GException(int code, int textCode, Assembly assembly, params object[] args) : this(code, textCode, assembly, null, args) { }
    public GException(int code, int textCode, Assembly assembly, Exception innerException, params object[] args)
      : base(code + ": " + GResources.GetResourceText(assembly, textCode, args), innerException)
    {
      ErrorCode = code;
    }
    /// <summary>Výjimka s hotovým textem bez kódu.</summary>
    protected GException(string message) : base(message) { }
    #endregion Konstruktory
    //--------------------------------------------------------------------------------------
    #region Properties
    public int ErrorCode { get; }
    /// <summary>Texty celého řetězu výjimek, každý na vlastním řádku.</summary>
    public string LongMessage
    {
      get
      {
        string sText = Message;
        for (Exception oInner = InnerException; oInner != null; oInner = oInner.InnerException)
          sText += Environment.NewLine + oInner.Message;
        return sText;
      }
    }
    #endregion Properties
    //--------------------------------------------------------------------------------------
    #region Methods
    /// <summary>Vrátí tuto nebo vnitřní výjimku daného typu, jinak null.</summary>
    public Exception GetInnerException(Type type)
    {
      for (Exception oException = this; oException != null; oException = oException.InnerException)
        if (type.IsInstanceOfType(oException)) return oException;
      return null;
    }
    #endregion Methods
  }

  public class GArgumentException : GException
  {
    public GArgumentException(int code, string paramName) : base(code, code, null, null, paramName) { ParamName = paramName; }
    public GArgumentException(int code, Assembly assembly, params object[] args) : base(code, assembly, args) { }
    public GArgumentException(int code, int textCode, Assembly assembly, params object[] args) : base(code, textCode, assembly, args) { }
    protected GArgumentException(string message, string paramName) : base(message) { ParamName = paramName; }
    public string ParamName { get; }
  }

  public class GArgumentNullException : GArgumentException
  {
    public GArgumentNullException(string paramName) : base("Value cannot be null: " + paramName, paramName) { }
    public GArgumentNullException(int code) : base(code, (Assembly)null) { }
    public GArgumentNullException(int code, string paramName) : base(code, paramName) { }
  }

  /// <summary>Texty chyb podle kódu z prostředků (.resources) sestavení.</summary>
  public static class GResources
  {
    /// <summary>Text kódu naformátovaný argumenty. Bez sestavení, nebo když jej sestavení nemá, hledá v načtených sestaveních.</summary>
    public static string GetResourceText(Assembly assembly, int code, params object[] args)
    {
      string sKey = code.ToString();
      string sText = FindText(assembly, sKey)
        ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => FindText(a, sKey)).FirstOrDefault(t => t != null);
      if (sText == null)
        return "Error " + sKey + ((args != null && args.Length > 0) ? " (" + string.Join(", ", args) + ")" : string.Empty);
      return (args != null && args.Length > 0) ? string.Format(sText, args) : sText;
    }

    private static string FindText(Assembly assembly, string key)
    {
      if (assembly == null) return null;
      foreach (string sName in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
      {
        string sText = new ResourceManager(sName.Substring(0, sName.Length - ".resources".Length), assembly).GetString(key);
        if (sText != null) return sText;
      }
      return null;
    }
  }
}
