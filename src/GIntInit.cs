using System;
using System.Reflection;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Interface;
using Telvovio.Support.Database;
using Telvovio.Support.Database.SPE;

namespace Telvovio.Int.Server
{
  /// <summary>
  /// Objektová reprezentace aplikační logiky interní knihovny pro iniciaci externích vazeb.
  /// </summary>
  public class GIntInit: GAppLogic, IGIntInit
  {
    #region ThisAssembly
    /// <summary>
    /// Vrátí <see cref="Assembly"/> tohoto objektu.
    /// </summary>
    private static Assembly ThisAssembly
    {
      get
      {
        return typeof(GIntInit).Assembly;
      }
    }
    #endregion ThisAssembly
    //--------------------------------------------------------------------------------------
    #region IGIntInit: Init
    /// <summary>Inicializuje serverový SPE spgintinitval.</summary>
    public void IntInitval()
    {
      // This overload uses the configured external system and always runs in its own transaction.
      IntInitval((GString)Configuration.IxsExt, true);
    }
    /// <summary>Inicializuje serverový SPE spgintinitval.</summary>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    public void IntInitval(GString ixsExt)
    {
      IntInitval(ixsExt, true);
    }
    /// <summary>Inicializuje serverový SPE spgintinitval.</summary>
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntInitval(bool newTransaction)
    {
      // With newTransaction false the caller must already hold the transaction, because no commit
      // or disconnect happens here.
      IntInitval((GString)Configuration.IxsExt, newTransaction);
    }
    /// <summary>Inicializuje serverový SPE spgintinitval.</summary>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntInitval(GString ixsExt, bool newTransaction)
    {
      gspg_intinitval procParam=new gspg_intinitval(Database);
      try
      {
        if (newTransaction)
        {
          ReinitServerContext();
        }
        // ixsExt is passed on unchecked; unlike the link methods, a null or empty value is not
        // replaced by the configured default.
        procParam.SetInParams(SessionInfo.LogPorCislo, new GInt16(0), ixsExt);
        procParam.Execute();
        if (newTransaction)
        {
          Database.Commit();
        }
      }
      catch (GFatalSplException fatalExc)
      {
        // Every failure rolls back, including a transaction owned by the caller when
        // newTransaction is false.
        Database.Rollback();
        throw new GException(23200014, ThisAssembly, fatalExc);
      }
      catch (GNonFatalSplException splExc)
      {
        Database.Rollback();
        throw new GException(23200015, 23200007, ThisAssembly, splExc, splExc.UserErrorText);
      }
      catch (Exception exc)
      {
        Database.Rollback();
        throw new GException(23200016, 23200014, ThisAssembly, exc);
      }
      finally 
      {
        if (newTransaction)
        {
          CondDbDisconnect();
        }
      }
    }
    #endregion IGIntInit: Init
    //--------------------------------------------------------------------------------------
    #region Konstruktory
    /// <summary>
    /// Inicializuje novou instanci třídy <see cref="GIntInit"/>.
    /// </summary>
    public GIntInit(): base()
    {
    }
    #endregion Konstruktory
  }
}
