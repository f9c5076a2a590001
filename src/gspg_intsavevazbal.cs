/*
 * Wraps one call to the database procedure SPG_INTSAVEVAZBAL of owner VAS. Callers fill nine input
 * values through the properties or a SetInParams overload, then call Execute. Execute prepares the
 * call, binds the inputs and six outputs in a fixed order, runs it and checks the result. Two
 * inputs take defaults when they are read while still null. Five of the outputs are kept in base
 * class error fields rather than in this class.
 */
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Support.Database;

namespace Telvovio.Int.Server
{
	/// <summary>
	/// Package: VAS.SPG_INTSAVEVAZBAL
	/// </summary>
	[System.Security.SecurityCritical()]
	public class gspg_intsavevazbal : GSpgLogicGinBase, General.GeneratedBy.GSPGenerator470
	{
		/// <summary>
		/// These are the input values; the SourceColumn set for each in the constructor names the
		/// procedure parameter it binds to.
		/// </summary>
		private GInt32 m_oa_log_por_cislo;
		private GInt16 m_oa_com_mode;
		private GString m_oa_id_seg;
		private GString m_oa_id_ext;
		private GString m_oa_id_int;
		private GInt16 m_oa_novy;
		private GInt16 m_oa_prepis;
		private GString m_oa_ixs_ext;
		private GString m_oa_ixs_zmp;
		
		/// <summary>
		/// This is the only output held in this class; the error outputs are stored in the base
		/// class.
		/// </summary>
		private GInt16 m_oo_vysl;
		
		public gspg_intsavevazbal( GDatabase db ) : base(db)
		{
			m_oa_log_por_cislo = new GInt32() { SourceColumn = "a_log_por_cislo" }; ;
			m_oa_com_mode = new GInt16() { SourceColumn = "a_com_mode" }; ;
			m_oa_id_seg = new GString(12) { SourceColumn = "a_id_seg" }; ;
			m_oa_id_ext = new GString(200) { SourceColumn = "a_id_ext" }; ;
			m_oa_id_int = new GString(254) { SourceColumn = "a_id_int" }; ;
			m_oa_novy = new GInt16() { SourceColumn = "a_novy" }; ;
			m_oa_prepis = new GInt16() { SourceColumn = "a_prepis" }; ;
			m_oa_ixs_ext = new GString(12) { SourceColumn = "a_ixs_ext" }; ;
			m_oa_ixs_zmp = new GString(12) { SourceColumn = "a_ixs_zmp" }; ;
			m_oo_vysl = new GInt16() { SourceColumn = "o_vysl" }; ;
			// These names identify the procedure this wrapper targets, VAS.SPG_INTSAVEVAZBAL.
			csOwnerName = "VAS";
			csPackageName = "";
			csProcedureName = "SPG_INTSAVEVAZBAL";
		}
		
		/// <summary>
		/// Builds the same wrapper, handing a null database to the base constructor.
		/// </summary>
		public gspg_intsavevazbal(  ) : this((GDatabase)null)
		{
		}
		
		public GInt32 a_log_por_cislo
		{
			get
			{
				// A null value is filled from the session's LogPorCislo on first read. Execute
				// reads this property, so it sends the session value unless a caller set one, and
				// the field keeps that value afterwards.
				if ( m_oa_log_por_cislo.IsNull ) 
					m_oa_log_por_cislo.DbValue = SessionInfo.LogPorCislo.DbValue;
				return m_oa_log_por_cislo;
			}
			set
			{
				m_oa_log_por_cislo = value;
			}
		}
		
		public GInt16 a_com_mode
		{
			get
			{
				// This is the same lazy default as above, here 0 when no mode was set.
				if ( m_oa_com_mode.IsNull ) 
					m_oa_com_mode.DbValue = 0;
				return m_oa_com_mode;
			}
			set
			{
				m_oa_com_mode = value;
			}
		}
		
		public GString a_id_seg
		{
			get
			{
				return m_oa_id_seg;
			}
			set
			{
				m_oa_id_seg = value;
			}
		}
		
		public GString a_id_ext
		{
			get
			{
				return m_oa_id_ext;
			}
			set
			{
				m_oa_id_ext = value;
			}
		}
		
		public GString a_id_int
		{
			get
			{
				return m_oa_id_int;
			}
			set
			{
				m_oa_id_int = value;
			}
		}
		
		public GInt16 a_novy
		{
			get
			{
				return m_oa_novy;
			}
			set
			{
				m_oa_novy = value;
			}
		}
		
		public GInt16 a_prepis
		{
			get
			{
				return m_oa_prepis;
			}
			set
			{
				m_oa_prepis = value;
			}
		}
		
		public GString a_ixs_ext
		{
			get
			{
				return m_oa_ixs_ext;
			}
			set
			{
				m_oa_ixs_ext = value;
			}
		}
		
		public GString a_ixs_zmp
		{
			get
			{
				return m_oa_ixs_zmp;
			}
			set
			{
				m_oa_ixs_zmp = value;
			}
		}
		
		public GInt32 o_err_code
		{
			get
			{
				// The five error outputs read and write base class fields instead of fields of
				// this class.
				return this.GinErrCode;
			}
			set
			{
				this.GinErrCode = value;
			}
		}
		
		public GInt32 o_sql_err
		{
			get
			{
				return this.GinSqlErr;
			}
			set
			{
				this.GinSqlErr = value;
			}
		}
		
		public GInt32 o_sam_err
		{
			get
			{
				return this.GinIsamErr;
			}
			set
			{
				this.GinIsamErr = value;
			}
		}
		
		public GString o_txt_err
		{
			get
			{
				return this.GinTxtErr;
			}
			set
			{
				this.GinTxtErr = value;
			}
		}
		
		public GString o_lok_err
		{
			get
			{
				return this.GinLokErr;
			}
			set
			{
				this.GinLokErr = value;
			}
		}
		
		public GInt16 o_vysl
		{
			get
			{
				return m_oo_vysl;
			}
			set
			{
				m_oo_vysl = value;
			}
		}

		/// <summary>
		/// Sets seven inputs but leaves a_log_por_cislo and a_com_mode untouched, so Execute falls
		/// back to the session number and mode 0 for them if they are still null.
		/// </summary>
		public void SetInParams( GString a_id_seg, GString a_id_ext, GString a_id_int, GInt16 a_novy, GInt16 a_prepis, GString a_ixs_ext, GString a_ixs_zmp)
		{
			// Every argument is checked before any is stored, so a null argument throws and leaves
			// all fields unchanged.
			if (a_id_seg == null) throw new GArgumentNullException(nameof(a_id_seg));
			if (a_id_ext == null) throw new GArgumentNullException(nameof(a_id_ext));
			if (a_id_int == null) throw new GArgumentNullException(nameof(a_id_int));
			if (a_novy == null) throw new GArgumentNullException(nameof(a_novy));
			if (a_prepis == null) throw new GArgumentNullException(nameof(a_prepis));
			if (a_ixs_ext == null) throw new GArgumentNullException(nameof(a_ixs_ext));
			if (a_ixs_zmp == null) throw new GArgumentNullException(nameof(a_ixs_zmp));
			
			// Only DbValue is assigned, so the constructor's objects and their SourceColumn names
			// stay in place, whereas the property setters replace the field with the caller's
			// object.
			m_oa_id_seg.DbValue = a_id_seg.DbValue;
			m_oa_id_ext.DbValue = a_id_ext.DbValue;
			m_oa_id_int.DbValue = a_id_int.DbValue;
			m_oa_novy.DbValue = a_novy.DbValue;
			m_oa_prepis.DbValue = a_prepis.DbValue;
			m_oa_ixs_ext.DbValue = a_ixs_ext.DbValue;
			m_oa_ixs_zmp.DbValue = a_ixs_zmp.DbValue;
		}
		
		/// <summary>
		/// Works like the shorter overload but also sets the two inputs that would otherwise take
		/// defaults.
		/// </summary>
		public void SetInParams( GInt32 a_log_por_cislo, GInt16 a_com_mode, GString a_id_seg, GString a_id_ext, GString a_id_int, GInt16 a_novy, GInt16 a_prepis, GString a_ixs_ext, GString a_ixs_zmp)
		{
			if (a_log_por_cislo == null) throw new GArgumentNullException(nameof(a_log_por_cislo));
			if (a_com_mode == null) throw new GArgumentNullException(nameof(a_com_mode));
			if (a_id_seg == null) throw new GArgumentNullException(nameof(a_id_seg));
			if (a_id_ext == null) throw new GArgumentNullException(nameof(a_id_ext));
			if (a_id_int == null) throw new GArgumentNullException(nameof(a_id_int));
			if (a_novy == null) throw new GArgumentNullException(nameof(a_novy));
			if (a_prepis == null) throw new GArgumentNullException(nameof(a_prepis));
			if (a_ixs_ext == null) throw new GArgumentNullException(nameof(a_ixs_ext));
			if (a_ixs_zmp == null) throw new GArgumentNullException(nameof(a_ixs_zmp));
			
			m_oa_log_por_cislo.DbValue = a_log_por_cislo.DbValue;
			m_oa_com_mode.DbValue = a_com_mode.DbValue;
			m_oa_id_seg.DbValue = a_id_seg.DbValue;
			m_oa_id_ext.DbValue = a_id_ext.DbValue;
			m_oa_id_int.DbValue = a_id_int.DbValue;
			m_oa_novy.DbValue = a_novy.DbValue;
			m_oa_prepis.DbValue = a_prepis.DbValue;
			m_oa_ixs_ext.DbValue = a_ixs_ext.DbValue;
			m_oa_ixs_zmp.DbValue = a_ixs_zmp.DbValue;
		}
		
		public void Execute(  )
		{
			SpPrepare(this.OwnerName, this.PackageName, this.ProcedureName);
			// Inputs are bound after SpPrepare by reading the properties, so the defaults for log
			// number and mode are applied at this point.
			SpDefineInParams(new IGDbType[] { a_log_por_cislo, a_com_mode, a_id_seg, a_id_ext, a_id_int, a_novy, a_prepis, a_ixs_ext, a_ixs_zmp });
			// The six outputs are bound through their properties, five of which read and write the
			// base class error fields.
			SpDefineOutParams(new IGDbType[] { o_err_code, o_sql_err, o_sam_err, o_txt_err, o_lok_err, o_vysl });
			SpExecute();
			// Runs only after SpExecute returns, so it checks the outcome of this call.
			CheckSpResult();
		}
		
		[System.Obsolete]
		public void ExecuteGin( bool AutoLog
, bool AutoEndTrans
, int LogPorCislo )
		{
			// The three arguments are ignored; this only runs Execute.
			Execute();
		}
	}
}
