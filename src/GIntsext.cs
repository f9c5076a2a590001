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
  ///  Třída obsluhující externí systémy - implementace metod rozhraní <see cref="IGIntsext"/> a objektu <c>INTSEXT</c>
  /// </summary>
  public class GIntsext: GAppLogic, IGIntsext
  {
    #region ThisAssembly
    /// <summary>
    /// Vrátí <see cref="Assembly"/> tohoto objektu.
    /// </summary>
    private static Assembly ThisAssembly
    {
      get
      {
        return typeof(GIntsext).Assembly;
      }
    }
    #endregion ThisAssembly
    //--------------------------------------------------------------------------------------
    #region Konstruktory
    /// <summary>
    /// Inicializuje novou instanci třídy <see cref="GIntsext"/>.
    /// </summary>
    public GIntsext(): base()
    {
    }
    #endregion Konstruktory
    //--------------------------------------------------------------------------------------
    #region IGIntsext: INTSEXT
    /// <summary>Načte naplatformě nezávislé vlastnosti externího systému z tabulky INTSEXT. Je vyžadováno, aby <paramref name="ixp"/> byl uveden.</summary>
    /// <param name="ixp">Hodnota externího systému; platná hodnota je povinná.</param>
    /// <param name="aktivni">Požadovaná hodnota parametru <c>AKTIVITA</c> pro databázi.</param>
    /// <returns><c>true</c>, pokud existuje externí záznam v databázi v tabulce <c>INTSEXT</c>.</returns>
    public bool ExistujeExterniSystem(GString ixp, bool aktivni)
    {
      return ExistujeExterniSystem(ixp, aktivni, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public bool ExistujeExterniSystem(GString ixsExt, bool aktivni, bool newTransaction)
    {
      // Only a null value is rejected; an empty but non-null identifier is still queried and
      // simply finds no row.
      if (ixsExt==null || ixsExt.IsNull)
      {
        throw new GArgumentNullException(23400102, "ixsExt");
      }
      try
      {
        if (newTransaction)
        {
          ReinitServerContext();
        }
        // Receives the selected column; its length of 12 has to match the ixs_ext column for the
        // select to bind.
        GString cIxs=new GString(12);
        // With aktivni true only rows with aktivita 100 count as existing; with false any
        // registered system counts regardless of its activity. ixsExt is bound as a parameter, not
        // concatenated into the SQL.
        return Database.SQL.SelectImmediate("SELECT ixs_ext FROM vas.intsext "+
                                            " WHERE    ixs_ext = ?"+
                                            (aktivni ? " AND aktivita = 100 " : ""),
                                            new IGDbType[] {ixsExt},
                                            new IGDbType[] {cIxs});
      }
      catch (Exception ex)
      {
        // Unlike the other methods, this one does not roll back on failure, because it only reads.
        throw new GException(23200017, ThisAssembly, ex, ixsExt.BaseValueTrimmed);
      }
      finally 
      {
        if (newTransaction)
        {
          CondDbDisconnect();
        }
      }
    }
    #endregion IGIntsext: INTSEXT
  }
}
