// Stand-in of the vendor database layer (Telvovio.Support.Database), handing on to Npgsql and
// PostgreSQL: one connection and transaction per thread, immediate selects with '?' parameters and
// the base of the generated stored procedure wrappers (gspg_*), which call owner.procedure with
// the IN values in their bound order and fill the OUT values in theirs.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Npgsql;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Support.Database.SPE;

namespace Telvovio.Support.Database
{
  /// <summary>Hodnota, kterou lze předat databázi.</summary>
  public interface IGDbType
  {
    string SourceColumn { get; set; }
    object DbValue { get; set; }
  }

  /// <summary>Databáze vlákna: jedno spojení a nejvýše jedna transakce.</summary>
  public class GDatabase
  {
    #region Fields
    [ThreadStatic] private static GDatabase m_oActiveDatabase;
    private NpgsqlConnection m_oConnection;
    private NpgsqlTransaction m_oTransaction;
    #endregion Fields
    //--------------------------------------------------------------------------------------
    #region Properties
    /// <summary>Databáze aktuálního vlákna, vytvořená při prvním použití.</summary>
    public static GDatabase ActiveDatabase => m_oActiveDatabase ?? (m_oActiveDatabase = new GDatabase());
    /// <summary>Připojovací řetězec z nastavení hostitele (connectionStrings, název VAS).</summary>
    public static string ConnectionString => ConfigurationManager.ConnectionStrings["VAS"]?.ConnectionString;
    public GSql SQL => new GSql(this);
    #endregion Properties
    //--------------------------------------------------------------------------------------
    #region Methods
    /// <summary>Připojí se, pokud ještě není připojeno.</summary>
    public void Connect()
    {
      if (m_oConnection == null)
      {
        NpgsqlConnection oConnection = new NpgsqlConnection(ConnectionString);
        oConnection.Open();
        m_oConnection = oConnection;
      }
    }

    /// <summary>Zahájí transakci, pokud žádná neběží.</summary>
    public void BeginTransaction()
    {
      Connect();
      if (m_oTransaction == null) m_oTransaction = m_oConnection.BeginTransaction();
    }

    public void Commit()
    {
      m_oTransaction?.Commit();
      m_oTransaction = null;
    }

    public void Rollback()
    {
      m_oTransaction?.Rollback();
      m_oTransaction = null;
    }

    /// <summary>Odvolá nepotvrzenou transakci a odpojí se.</summary>
    public void Disconnect()
    {
      Rollback();
      m_oConnection?.Dispose();
      m_oConnection = null;
    }

    /// <summary>Příkaz v transakci vlákna; každý '?' je parametr v pořadí hodnot.</summary>
    internal NpgsqlCommand CreateCommand(string sql, IEnumerable<IGDbType> inValues)
    {
      Connect();
      NpgsqlCommand oCommand = new NpgsqlCommand(string.Empty, m_oConnection, m_oTransaction);
      string[] asParts = sql.Split('?');
      string sText = asParts[0];
      int i = 0;
      foreach (IGDbType oValue in inValues ?? Enumerable.Empty<IGDbType>())
      {
        if (i + 1 >= asParts.Length) throw new ArgumentException("More values than parameters: " + sql);
        oCommand.Parameters.Add(new NpgsqlParameter("p" + i, oValue.DbValue));
        sText += "@p" + i + asParts[++i];
      }
      if (i + 1 != asParts.Length) throw new ArgumentException("Fewer values than parameters: " + sql);
      oCommand.CommandText = sText;
      return oCommand;
    }

    /// <summary>Naplní výstupní hodnoty z prvního řádku; false, když žádný není.</summary>
    internal bool ReadFirstRow(NpgsqlCommand command, IList<IGDbType> outValues)
    {
      using (command)
      using (NpgsqlDataReader oReader = command.ExecuteReader())
      {
        if (!oReader.Read()) return false;
        for (int i = 0; i < outValues.Count; i++) outValues[i].DbValue = oReader.GetValue(i);
        return true;
      }
    }
    #endregion Methods
  }

  /// <summary>Přímé SQL příkazy databáze.</summary>
  public class GSql
  {
    private readonly GDatabase m_oDatabase;
    public GSql(GDatabase database) { m_oDatabase = database; }

    /// <summary>Provede SELECT a výstupní hodnoty naplní z prvního řádku; true, když řádek je.</summary>
    public bool SelectImmediate(string sql, IGDbType[] inValues, IGDbType[] outValues)
    {
      return m_oDatabase.ReadFirstRow(m_oDatabase.CreateCommand(sql, inValues), outValues ?? new IGDbType[0]);
    }
  }

  /// <summary>Základ generovaných obalů uložených procedur.</summary>
  public abstract class GSpgLogicGinBase : IGObject
  {
    #region Fields
    protected string csOwnerName = string.Empty;
    protected string csPackageName = string.Empty;
    protected string csProcedureName = string.Empty;
    private readonly GDatabase m_oDatabase;
    private string m_sCall;
    private IGDbType[] m_aoInParams = new IGDbType[0];
    private IGDbType[] m_aoOutParams = new IGDbType[0];
    #endregion Fields
    //--------------------------------------------------------------------------------------
    #region Konstruktory
    /// <summary>Bez databáze se použije databáze vlákna.</summary>
    protected GSpgLogicGinBase(GDatabase db)
    {
      m_oDatabase = db ?? GDatabase.ActiveDatabase;
    }
    #endregion Konstruktory
    //--------------------------------------------------------------------------------------
    #region Properties
    public string OwnerName => csOwnerName;
    public string PackageName => csPackageName;
    public string ProcedureName => csProcedureName;
    protected GSessionInfo SessionInfo { get; } = new GSessionInfo();
    public GInt32 GinErrCode { get; set; } = new GInt32 { SourceColumn = "o_err_code" };
    public GInt32 GinSqlErr { get; set; } = new GInt32 { SourceColumn = "o_sql_err" };
    public GInt32 GinIsamErr { get; set; } = new GInt32 { SourceColumn = "o_isam_err" };
    public GString GinTxtErr { get; set; } = new GString(254) { SourceColumn = "o_txt_err" };
    public GString GinLokErr { get; set; } = new GString(254) { SourceColumn = "o_lok_err" };
    public GInt32 o_err_code => GinErrCode;
    public GInt32 o_sql_err => GinSqlErr;
    public GInt32 o_isam_err => GinIsamErr;
    public GString o_txt_err => GinTxtErr;
    public GString o_lok_err => GinLokErr;
    #endregion Properties
    //--------------------------------------------------------------------------------------
    #region Methods
    /// <summary>Připraví volání owner[.package].procedure.</summary>
    protected void SpPrepare(string ownerName, string packageName, string procedureName)
    {
      m_sCall = string.Join(".", new[] { ownerName, packageName, procedureName }.Where(s => !string.IsNullOrEmpty(s))).ToLowerInvariant();
    }

    protected void SpDefineInParams(params IGDbType[] inParams) { m_aoInParams = inParams; }

    protected void SpDefineOutParams(params IGDbType[] outParams) { m_aoOutParams = outParams; }

    /// <summary>Zavolá proceduru; její výstupní sloupce plní výstupní hodnoty v pořadí.</summary>
    protected void SpExecute()
    {
      string sSql = "SELECT * FROM " + m_sCall + "(" + string.Join(", ", m_aoInParams.Select(p => "?")) + ")";
      if (!m_oDatabase.ReadFirstRow(m_oDatabase.CreateCommand(sSql, m_aoInParams), m_aoOutParams))
        throw new GFatalSplException(m_sCall + ": no result row");
    }

    /// <summary>Chyba SQL nebo ISAM je fatální, jiný kód chyby nefatální s textem procedury.</summary>
    protected void CheckSpResult()
    {
      string sText = GinTxtErr.IsNull ? string.Empty : GinTxtErr.BaseValueTrimmed;
      if ((!GinSqlErr.IsNull && GinSqlErr.BaseValue != 0) || (!GinIsamErr.IsNull && GinIsamErr.BaseValue != 0))
        throw new GFatalSplException(m_sCall + ": " + sText);
      if (!GinErrCode.IsNull && GinErrCode.BaseValue != 0)
        throw new GNonFatalSplException(sText);
    }
    #endregion Methods
  }
}

namespace Telvovio.Support.Database.SPE
{
  /// <summary>Fatální chyba procedury (SQL nebo ISAM).</summary>
  public class GFatalSplException : GException
  {
    public GFatalSplException(string message) : base(message) { }
  }

  /// <summary>Chyba zpracování, kterou procedura hlásí uživateli.</summary>
  public class GNonFatalSplException : GException
  {
    public GNonFatalSplException(string userErrorText) : base(userErrorText) { UserErrorText = userErrorText; }
    public string UserErrorText { get; }
  }
}
