using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.General.GeneratedBy;
using Telvovio.Support.Database;
using System;
namespace Telvovio.Int.Server {
  #pragma warning disable 1591
  /// <summary>
  /// Wraps the stored procedure VAS.SPG_BUCGETREQID. The caller fills the IN parameters, calls
  /// Execute, then reads v_req_id and the error outputs. The default constructor passes a null
  /// database, so the base class has to resolve the connection itself.
  /// </summary>
  [System.Security.SecurityCritical]
  public class gspg_bucgetreqid : GSpgLogicGinBase, GSPGenerator470 {
    private GInt16 m_oa_com_mode;
    private GInt32 m_oa_log_por_cislo;
    private GString m_oa_lic;
    private GString m_oa_ico;
    private GString m_oa_ucs;
    private GString m_oa_uus;
    private GString m_oa_zmenu_prov;
    private GInt32 m_ov_req_id;
    /// <summary>
    /// The database parameter is obsolete. Instead, use GDatabase.ActiveDatabase.
    /// Example:
    ///  using (new GDatabasePerThreadRouter(new GDatabase(connectionName))){
    ///    using (gspg_bucgetreqid gsp = new gspg_bucgetreqid ()){
    ///      gsp.SetInParams(...);
    ///      gsp.Execute(); } }
    /// Note: GDatabase.ActiveDatabase is set the first time Database is touched using the current connection (GDbConnection) set with GDbConnectionPerThreadManager.ConnectionPerThreadManager.SetConnectionForThread.
    /// </summary>
    public gspg_bucgetreqid(GDatabase db) : base(db) {
      // SourceColumn names must match the procedure's parameter names. Renaming one here breaks
      // the binding even though the property name stays the same.
      m_oa_com_mode = new GInt16 { SourceColumn = "a_com_mode"};
      m_oa_log_por_cislo = new GInt32 { SourceColumn = "a_log_por_cislo"};
      // The lengths 4, 10, 10, 10 and 12 follow the CHAR widths in the property summaries. Change
      // them only together with the procedure signature.
      m_oa_lic = new GString(4) { SourceColumn = "a_lic"};
      m_oa_ico = new GString(10) { SourceColumn = "a_ico"};
      m_oa_ucs = new GString(10) { SourceColumn = "a_ucs"};
      m_oa_uus = new GString(10) { SourceColumn = "a_uus"};
      m_oa_zmenu_prov = new GString(12) { SourceColumn = "a_zmenu_prov"};
      m_ov_req_id = new GInt32 { SourceColumn = "v_req_id"};
      // An empty package name means the procedure is called at owner level, not inside a package.
      this.csOwnerName = "VAS";
      this.csPackageName = "";
      this.csProcedureName = "SPG_BUCGETREQID";
    } // constructor
    public gspg_bucgetreqid() : this(null) {} // empty constructor
    /// <summary>
    /// A_COM_MODE IN (INTEGER(0))
    /// </summary>
    public GInt16 a_com_mode {
      get {
        // If a_com_mode was never set, the getter sends 0 instead of NULL. Execute reads this
        // getter, so the default is applied on every call.
        if (this.m_oa_com_mode.IsNull) {
           this.m_oa_com_mode.DbValue = 0;
        } // IsNull
        return this.m_oa_com_mode;
      }
      // The setter replaces the whole object, so the caller's instance becomes the one that gets
      // bound. SetInParams instead copies only DbValue.
      set { this.m_oa_com_mode = value; }
    } // a_com_mode
    /// <summary>
    /// A_LOG_POR_CISLO IN (INTEGER(0))
    /// </summary>
    public GInt32 a_log_por_cislo {
      get {
        // If no log number was set, the session's LogPorCislo is copied in on first read. Later
        // session changes do not reach this instance once it holds a value.
        if (this.m_oa_log_por_cislo.IsNull) {
          this.m_oa_log_por_cislo.DbValue = this.SessionInfo.LogPorCislo.DbValue;
        } // IsNull
        return this.m_oa_log_por_cislo;
      }
      set { this.m_oa_log_por_cislo = value; }
    } // a_log_por_cislo
    /// <summary>
    /// A_LIC IN (CHAR(4))
    /// </summary>
    public GString a_lic {
      get { return m_oa_lic; }
      set { m_oa_lic = value; }
    } // a_lic
    /// <summary>
    /// A_ICO IN (CHAR(10))
    /// </summary>
    public GString a_ico {
      get { return m_oa_ico; }
      set { m_oa_ico = value; }
    } // a_ico
    /// <summary>
    /// A_UCS IN (CHAR(10))
    /// </summary>
    public GString a_ucs {
      get { return m_oa_ucs; }
      set { m_oa_ucs = value; }
    } // a_ucs
    /// <summary>
    /// A_UUS IN (CHAR(10))
    /// </summary>
    public GString a_uus {
      get { return m_oa_uus; }
      set { m_oa_uus = value; }
    } // a_uus
    /// <summary>
    /// A_ZMENU_PROV IN (CHAR(12))
    /// </summary>
    public GString a_zmenu_prov {
      get { return m_oa_zmenu_prov; }
      set { m_oa_zmenu_prov = value; }
    } // a_zmenu_prov
    /// <summary>
    /// O_ERR_CODE OUT (INTEGER(4))
    /// </summary>
    public GInt32 err_code {
        // The error outputs are stored in the base class. The base class presumably uses them in
        // CheckSpResult to decide whether the call failed.
        get { return base.GinErrCode; }
        set { base.GinErrCode = value; }
    } // err_code
    /// <summary>
    /// O_SQL_ERR OUT (INTEGER(4))
    /// </summary>
    public GInt32 sql_err {
        get { return base.GinSqlErr; }
        set { base.GinSqlErr = value; }
    } // sql_err
    /// <summary>
    /// O_ISAM_ERR OUT (INTEGER(4))
    /// </summary>
    public GInt32 isam_err {
        get { return base.GinIsamErr; }
        set { base.GinIsamErr = value; }
    } // isam_err
    /// <summary>
    /// O_TXT_ERR OUT (CHAR(254))
    /// </summary>
    public GString txt_err {
        get { return base.GinTxtErr; }
        set { base.GinTxtErr = value; }
    } // txt_err
    /// <summary>
    /// O_LOK_ERR OUT (CHAR(254))
    /// </summary>
    public GString o_lok_err {
        get { return base.GinLokErr; }
        set { base.GinLokErr = value; }
    } // o_lok_err
    /// <summary>
    /// V_REQ_ID OUT (INTEGER(4))
    /// </summary>
    public GInt32 v_req_id {
      get { return m_ov_req_id; }
      set { m_ov_req_id = value; }
    } // v_req_id
    /// <summary>
    /// Sets the IN parameters
    /// </summary>
    /// <param name="a_lic"></param>
    /// <param name="a_ico"></param>
    /// <param name="a_ucs"></param>
    /// <param name="a_uus"></param>
    /// <param name="a_zmenu_prov"></param>
    public void SetInParams(GString a_lic, GString a_ico, GString a_ucs, GString a_uus, GString a_zmenu_prov) {
      // Every argument is checked for null before any value is copied. An exception therefore
      // leaves earlier parameter values untouched instead of half-updated.
      if (a_lic == null) { throw new GArgumentNullException("a_lic"); }
      if (a_ico == null) { throw new GArgumentNullException("a_ico"); }
      if (a_ucs == null) { throw new GArgumentNullException("a_ucs"); }
      if (a_uus == null) { throw new GArgumentNullException("a_uus"); }
      if (a_zmenu_prov == null) { throw new GArgumentNullException("a_zmenu_prov"); }
      this.m_oa_lic.DbValue = a_lic.DbValue;
      this.m_oa_ico.DbValue = a_ico.DbValue;
      this.m_oa_ucs.DbValue = a_ucs.DbValue;
      this.m_oa_uus.DbValue = a_uus.DbValue;
      this.m_oa_zmenu_prov.DbValue = a_zmenu_prov.DbValue;
    } // SetInParams
    /// <summary>
    /// Sets the IN parameters
    /// </summary>
    /// <param name="a_com_mode"></param>
    /// <param name="a_log_por_cislo"></param>
    /// <param name="a_lic"></param>
    /// <param name="a_ico"></param>
    /// <param name="a_ucs"></param>
    /// <param name="a_uus"></param>
    /// <param name="a_zmenu_prov"></param>
    public void SetInParams(GInt16 a_com_mode, GInt32 a_log_por_cislo, GString a_lic, GString a_ico, GString a_ucs, GString a_uus, GString a_zmenu_prov) {
      if (a_com_mode == null) { throw new GArgumentNullException("a_com_mode"); }
      if (a_log_por_cislo == null) { throw new GArgumentNullException("a_log_por_cislo"); }
      if (a_lic == null) { throw new GArgumentNullException("a_lic"); }
      if (a_ico == null) { throw new GArgumentNullException("a_ico"); }
      if (a_ucs == null) { throw new GArgumentNullException("a_ucs"); }
      if (a_uus == null) { throw new GArgumentNullException("a_uus"); }
      if (a_zmenu_prov == null) { throw new GArgumentNullException("a_zmenu_prov"); }
      this.m_oa_com_mode.DbValue = a_com_mode.DbValue;
      this.m_oa_log_por_cislo.DbValue = a_log_por_cislo.DbValue;
      this.m_oa_lic.DbValue = a_lic.DbValue;
      this.m_oa_ico.DbValue = a_ico.DbValue;
      this.m_oa_ucs.DbValue = a_ucs.DbValue;
      this.m_oa_uus.DbValue = a_uus.DbValue;
      this.m_oa_zmenu_prov.DbValue = a_zmenu_prov.DbValue;
    } // SetInParams
    /// <summary>
    /// Executes the SPG procedure
    /// </summary>
    public void Execute() {
      // The order matters: prepare first, then bind the IN and OUT parameters in the procedure's
      // positional order, then execute, then check the result. Reordering the arguments binds
      // values to the wrong parameters.
      this.SpPrepare(this.OwnerName, this.PackageName, this.ProcedureName);
      this.SpDefineInParams(this.a_com_mode, this.a_log_por_cislo, this.a_lic, this.a_ico, this.a_ucs, this.a_uus, this.a_zmenu_prov);
      this.SpDefineOutParams(this.err_code, this.sql_err, this.isam_err, this.txt_err, this.o_lok_err, this.v_req_id);
      this.SpExecute();
      // CheckSpResult runs after the procedure returns, so the out values are filled before any
      // failure is reported.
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
  } // gspg_bucgetreqid
} // namespace Telvovio.Int.Server
