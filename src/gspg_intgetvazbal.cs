using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Server;
using Telvovio.General.GeneratedBy;
using System;
using Telvovio.Support.Database;
namespace Telvovio.Int.Server {
  #pragma warning disable 1591
  /// <summary>
  /// Wraps VAS.SPG_INTGETVAZBAL. It has the same parameters and binding order as gspg_intgetvazba3
  /// but calls a different procedure, and its setters replace whole objects.
  /// </summary>
  [System.Security.SecurityCritical]
  public class gspg_intgetvazbal : GSpgLogicGinBase, GSPGenerator470 {
    private GInt32 m_oa_log_por_cislo;
    private GInt16 m_oa_com_mode;
    private GString m_oa_id_seg;
    private GString m_oa_id_ext;
    private GString m_oa_ixs_ext;
    private GString m_oo_id_int;
    private GInt16 m_oo_vysl;
    /// <summary>
    /// The database parameter is obsolete. Instead, use GDatabase.ActiveDatabase.
    /// Example:
    ///  using (new GDatabasePerThreadRouter(new GDatabase(connectionName))){
    ///    using (gspg_intgetvazbal gsp = new gspg_intgetvazbal ()){
    ///      gsp.SetInParams(...);
    ///      gsp.Execute(); } }
    /// Note: GDatabase.ActiveDatabase is set the first time Database is touched using the current connection (GDbConnection) set with GDbConnectionPerThreadManager.ConnectionPerThreadManager.SetConnectionForThread.
    /// </summary>
    public gspg_intgetvazbal(GDatabase db) : base(db) {
      m_oa_log_por_cislo = new GInt32 { SourceColumn = "a_log_por_cislo"};
      m_oa_com_mode = new GInt16 { SourceColumn = "a_com_mode"};
      m_oa_id_seg = new GString(12) { SourceColumn = "a_id_seg"};
      // The widths match gspg_intgetvazba3: 12 for the segment and index, 201 for the external id,
      // and 254 for the internal id.
      m_oa_id_ext = new GString(201) { SourceColumn = "a_id_ext"};
      m_oa_ixs_ext = new GString(12) { SourceColumn = "a_ixs_ext"};
      m_oo_id_int = new GString(254) { SourceColumn = "o_id_int"};
      m_oo_vysl = new GInt16 { SourceColumn = "o_vysl"};
      this.csOwnerName = "VAS";
      this.csPackageName = "";
      // No SourceColumn is assigned to the error outputs here, so whatever names the base class
      // gives them are used.
      this.csProcedureName = "SPG_INTGETVAZBAL";
    } // constructor
    public gspg_intgetvazbal() : this(null) {} // empty constructor
    /// <summary>
    /// A_LOG_POR_CISLO IN (INTEGER(0))
    /// </summary>
    public GInt32 a_log_por_cislo {
      get {
        // An unset log number takes the session's LogPorCislo on first read.
        if (this.m_oa_log_por_cislo.IsNull) {
          this.m_oa_log_por_cislo.DbValue = this.SessionInfo.LogPorCislo.DbValue;
        } // IsNull
        return this.m_oa_log_por_cislo;
      }
      // The setter swaps in the caller's object, including its SourceColumn. A value set this way
      // must carry the correct parameter name, or the binding will not match.
      set { this.m_oa_log_por_cislo = value; }
    } // a_log_por_cislo
    /// <summary>
    /// A_COM_MODE IN (INTEGER(0))
    /// </summary>
    public GInt16 a_com_mode {
      get {
        // An unset com mode is sent as 0.
        if (this.m_oa_com_mode.IsNull) {
           this.m_oa_com_mode.DbValue = 0;
        } // IsNull
        return this.m_oa_com_mode;
      }
      set { this.m_oa_com_mode = value; }
    } // a_com_mode
    /// <summary>
    /// A_ID_SEG IN (CHAR(12))
    /// </summary>
    public GString a_id_seg {
      get { return m_oa_id_seg; }
      set { this.m_oa_id_seg = value; }
    } // a_id_seg
    /// <summary>
    /// A_ID_EXT IN (CHAR(201))
    /// </summary>
    public GString a_id_ext {
      get { return m_oa_id_ext; }
      set { this.m_oa_id_ext = value; }
    } // a_id_ext
    /// <summary>
    /// A_IXS_EXT IN (CHAR(12))
    /// </summary>
    public GString a_ixs_ext {
      get { return m_oa_ixs_ext; }
      set { this.m_oa_ixs_ext = value; }
    } // a_ixs_ext
    /// <summary>
    /// O_ERR_CODE OUT (INTEGER(4))
    /// </summary>
    public new GInt32 o_err_code {
        get { return base.GinErrCode; }
        // This replaces the base error object. A later SetInParams does not touch it, and Execute
        // binds whichever object is current.
        set { base.GinErrCode = value; }
    } // o_err_code
    /// <summary>
    /// O_SQL_ERR OUT (INTEGER(4))
    /// </summary>
    public new GInt32 o_sql_err {
        get { return base.GinSqlErr; }
        set { base.GinSqlErr = value; }
    } // o_sql_err
    /// <summary>
    /// O_ISAM_ERR OUT (INTEGER(4))
    /// </summary>
    public new GInt32 o_isam_err {
        get { return base.GinIsamErr; }
        set { base.GinIsamErr = value; }
    } // o_isam_err
    /// <summary>
    /// O_TXT_ERR OUT (CHAR(254))
    /// </summary>
    public new GString o_txt_err {
        get { return base.GinTxtErr; }
        set { base.GinTxtErr = value; }
    } // o_txt_err
    /// <summary>
    /// O_LOK_ERR OUT (CHAR(254))
    /// </summary>
    public new GString o_lok_err {
        get { return base.GinLokErr; }
        set { base.GinLokErr = value; }
    } // o_lok_err
    /// <summary>
    /// O_ID_INT OUT (CHAR(254))
    /// </summary>
    public GString o_id_int {
      get { return m_oo_id_int; }
      set { this.m_oo_id_int = value; }
    } // o_id_int
    /// <summary>
    /// O_VYSL OUT (INTEGER(0))
    /// </summary>
    public GInt16 o_vysl {
      get { return m_oo_vysl; }
      set { this.m_oo_vysl = value; }
    } // o_vysl
    /// <summary>
    /// Sets the IN parameters
    /// </summary>
    /// <param name="a_id_seg"></param>
    /// <param name="a_id_ext"></param>
    /// <param name="a_ixs_ext"></param>
    public void SetInParams(GString a_id_seg, GString a_id_ext, GString a_ixs_ext) {
      // All arguments are checked for null before any copy, so the earlier values survive an
      // exception.
      if (a_id_seg == null) { throw new GArgumentNullException("a_id_seg"); }
      if (a_id_ext == null) { throw new GArgumentNullException("a_id_ext"); }
      if (a_ixs_ext == null) { throw new GArgumentNullException("a_ixs_ext"); }
      this.m_oa_id_seg.DbValue = a_id_seg.DbValue;
      this.m_oa_id_ext.DbValue = a_id_ext.DbValue;
      this.m_oa_ixs_ext.DbValue = a_ixs_ext.DbValue;
    } // SetInParams
    /// <summary>
    /// Sets the IN parameters
    /// </summary>
    /// <param name="a_log_por_cislo"></param>
    /// <param name="a_com_mode"></param>
    /// <param name="a_id_seg"></param>
    /// <param name="a_id_ext"></param>
    /// <param name="a_ixs_ext"></param>
    public void SetInParams(GInt32 a_log_por_cislo, GInt16 a_com_mode, GString a_id_seg, GString a_id_ext, GString a_ixs_ext) {
      if (a_log_por_cislo == null) { throw new GArgumentNullException("a_log_por_cislo"); }
      if (a_com_mode == null) { throw new GArgumentNullException("a_com_mode"); }
      if (a_id_seg == null) { throw new GArgumentNullException("a_id_seg"); }
      if (a_id_ext == null) { throw new GArgumentNullException("a_id_ext"); }
      if (a_ixs_ext == null) { throw new GArgumentNullException("a_ixs_ext"); }
      this.m_oa_log_por_cislo.DbValue = a_log_por_cislo.DbValue;
      this.m_oa_com_mode.DbValue = a_com_mode.DbValue;
      this.m_oa_id_seg.DbValue = a_id_seg.DbValue;
      this.m_oa_id_ext.DbValue = a_id_ext.DbValue;
      this.m_oa_ixs_ext.DbValue = a_ixs_ext.DbValue;
    } // SetInParams
    /// <summary>
    /// Executes the SPG procedure
    /// </summary>
    public void Execute() {
      this.SpPrepare(this.OwnerName, this.PackageName, this.ProcedureName);
      // The binding order must match the procedure's signature exactly: five IN parameters, then
      // seven OUT parameters.
      this.SpDefineInParams(this.a_log_por_cislo, this.a_com_mode, this.a_id_seg, this.a_id_ext, this.a_ixs_ext);
      this.SpDefineOutParams(this.o_err_code, this.o_sql_err, this.o_isam_err, this.o_txt_err, this.o_lok_err, this.o_id_int, this.o_vysl);
      this.SpExecute();
      // CheckSpResult runs last, after the outputs are filled.
      this.CheckSpResult();
    }
    /// <summary>
    /// Executes the SPG procedure and optionally logs the (first) SELECT statement.
    /// Instead of .ExecuteGin you should use .Execute.<br></br>
    /// </summary>
    [Obsolete]
    public void ExecuteGin(bool AutoLog, bool AutoEndTrans, int LogPorCislo) {
      this.Execute();
    }
  } // gspg_intgetvazbal
} // namespace Telvovio.Int.Server
