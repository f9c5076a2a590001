// Stand-in of the vendor application server's part that the logic classes use
// (Telvovio.General.ApplicationServer): the logic base class with its database, configuration,
// session and server context read from the host's settings (App.config), the service catalog
// that hands connectors to the logic, and the exception text of the core logic.
using System;
using System.Collections.Generic;
using System.Configuration;
using Telvovio.General.ApplicationInterface;
using Telvovio.Support.Database;

namespace Telvovio.General.ApplicationServer
{
  /// <summary>Základ aplikační logiky.</summary>
  public abstract class GAppLogic : IGAppLogic
  {
    #region Properties
    /// <summary>Databáze vlákna.</summary>
    protected GDatabase Database => GDatabase.ActiveDatabase;
    protected GConfiguration Configuration { get; } = new GConfiguration();
    protected GSessionInfo SessionInfo { get; } = new GSessionInfo();
    protected GServerContext ServerContext => new GServerContext(Database);
    #endregion Properties
    //--------------------------------------------------------------------------------------
    #region Methods
    /// <summary>Připojí databázi vlákna a zahájí transakci.</summary>
    protected void ReinitServerContext() => Database.BeginTransaction();
    /// <summary>Odpojí databázi vlákna; nepotvrzená transakce se odvolá.</summary>
    protected void CondDbDisconnect() => Database.Disconnect();
    #endregion Methods
  }

  /// <summary>Konfigurace aplikace z nastavení hostitele.</summary>
  public class GConfiguration
  {
    public GString IxsExt => ConfigurationManager.AppSettings["IxsExt"];
  }

  /// <summary>Údaje relace z nastavení hostitele.</summary>
  public class GSessionInfo
  {
    public GInt32 LogPorCislo => int.Parse(ConfigurationManager.AppSettings["LogPorCislo"] ?? "0");
    public GString IxsZmp => ConfigurationManager.AppSettings["IxsZmp"] ?? string.Empty;
  }

  /// <summary>Kontext serveru: verze databáze a její parametry.</summary>
  public class GServerContext
  {
    private readonly GDatabase m_oDatabase;
    public GServerContext(GDatabase database) { m_oDatabase = database; }

    /// <summary>true, když verze databáze (vas.verze_db) je alespoň major.minor.</summary>
    public bool TestMinDbVersion(int major, int minor)
    {
      return m_oDatabase.SQL.SelectImmediate("SELECT major FROM vas.verze_db WHERE major > ? OR (major = ? AND minor >= ?)",
        new IGDbType[] { new GInt32(major), new GInt32(major), new GInt32(minor) }, new IGDbType[] { new GInt32() });
    }

    public GServerConfiguration GetConfiguration() => new GServerConfiguration(m_oDatabase);
  }

  /// <summary>Parametry databáze (vas.parametry_db).</summary>
  public class GServerConfiguration
  {
    private readonly GDatabase m_oDatabase;
    public GServerConfiguration(GDatabase database) { m_oDatabase = database; }

    /// <summary>Hodnota parametru, nebo prázdný řetězec, když chybí.</summary>
    public string GetDatabaseParameter(string name)
    {
      GString cHodnota = new GString(254);
      m_oDatabase.SQL.SelectImmediate("SELECT hodnota FROM vas.parametry_db WHERE nazev = ?", new IGDbType[] { (GString)name }, new IGDbType[] { cHodnota });
      return cHodnota.IsNull ? string.Empty : cHodnota.BaseValueTrimmed;
    }

    public int GetDatabaseParameter(string name, int defaultValue)
    {
      int iValue;
      return int.TryParse(GetDatabaseParameter(name), out iValue) ? iValue : defaultValue;
    }
  }

  public interface IGCoreServerLogic
  {
    string GetExceptionDetailedText(Exception exception);
  }

  public class GCoreServerLogic : IGCoreServerLogic
  {
    /// <summary>Text celého řetězu výjimek.</summary>
    public string GetExceptionDetailedText(Exception exception) => (exception as GException)?.LongMessage ?? exception.ToString();
  }

  /// <summary>Tajemství požadavku pro AIB.</summary>
  public class GAibRequestSecrets { }

  public static class ApplicationInfo
  {
    public const string Revize = "Revize";
  }

  /// <summary>Konfigurace externí logiky.</summary>
  public class GAppLogicExternalConfiguration
  {
    public GAppLogicExternalConfiguration(IGAppLogic logic) { Logic = logic; }
    public IGAppLogic Logic { get; }
    public string Faze { get; set; }
    public bool AIB_Enabled { get; set; }
  }

  public interface IGExternalLogicConfigProvider
  {
    GAppLogicExternalConfiguration CreateConfig();
  }

  /// <summary>Katalog služeb: předává logice konektor, který hostitel zaregistroval.</summary>
  public static class GServiceCatalog
  {
    private static readonly Dictionary<Type, object> m_oConnectors = new Dictionary<Type, object>();

    public static void Register<T>(T connector) where T : class { lock (m_oConnectors) m_oConnectors[typeof(T)] = connector; }

    public static T Mediate<T>(IGAppLogic caller, GAibRequestSecrets secrets) where T : class
    {
      // AIB is not available here, so a configuration asking for it is refused.
      GAppLogicExternalConfiguration oConfig = (caller as IGExternalLogicConfigProvider)?.CreateConfig();
      if (oConfig != null && oConfig.AIB_Enabled)
        throw new GException(90000001, typeof(GServiceCatalog).Assembly, typeof(T).Name);
      object oConnector;
      lock (m_oConnectors)
        if (!m_oConnectors.TryGetValue(typeof(T), out oConnector))
          throw new GException(90000002, typeof(GServiceCatalog).Assembly, typeof(T).Name);
      return (T)oConnector;
    }
  }
}
