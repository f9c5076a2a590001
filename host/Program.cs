/*
 * Runs one command per process. The first argument picks a handler from a case-insensitive table,
 * the remaining arguments go to that handler in the order of the called method's parameters, and
 * results and out values are printed one per line. Before any command runs, Main registers the
 * bank gateway and inventory connectors in GServiceCatalog from the app settings. Main returns 2
 * for an unknown or missing command, 1 when the command throws, with the message on standard
 * error, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Interface;
using Telvovio.Int.Server;
using Telvovio.Support.Database;
using Telvovio.Support.ExtData;
using Telvovio.Security.Service;

namespace Telvovio.Int.Host
{
  /// <summary>
  /// Hostitel: dělá za aplikační server to, co potřebují logické třídy. Každý příkaz je pojmenován
  /// po metodě, argumenty jdou v jejím pořadí; vypíše návratovou hodnotu a výstupní hodnoty.
  /// </summary>
  public static class Program
  {
    /// <summary>
    /// A missing argument throws IndexOutOfRangeException and a bad number throws FormatException.
    /// Both reach the catch in Main and end with exit code 1.
    /// </summary>
    private static readonly Dictionary<string, Action<string[]>> m_oCommands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase)
    {
      ["VypocetCrc"] = a =>
      {
        string sCrcDavka;
        // The return value is printed first and the out value sCrcDavka on the next line.
        Console.WriteLine(GIntDnpCrc.VypocetCrc(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]), a[3], out sCrcDavka));
        Console.WriteLine(sCrcDavka);
      },
      ["KontrolaCrc"] = a => Console.WriteLine(GIntDnpCrc.KontrolaCrc(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]), a[3])),
      ["IntInitval"] = a =>
      {
        bool bNewTransaction;
        // The overload is chosen by argument shape. No argument calls IntInitval(); one argument
        // that parses as a bool, ignoring case, goes to the bool overload; any other single
        // argument is taken as ixsExt; two arguments give ixsExt and a bool. For example,
        // IntInitval False sets newTransaction to false rather than passing an ixsExt of False.
        if (a.Length == 0) new GIntInit().IntInitval();
        else if (a.Length == 1 && bool.TryParse(a[0], out bNewTransaction)) new GIntInit().IntInitval(bNewTransaction);
        else if (a.Length == 1) new GIntInit().IntInitval((GString)a[0]);
        else new GIntInit().IntInitval((GString)a[0], bool.Parse(a[1]));
      },
      // <idExterni> <segment> [ixsExt], or <idSubjektu> <externiId> <segment> <ixsExt>
      ["IntGetVazba"] = a => Print(a.Length == 4
        ? Segment(a[2], s => new GIntddav().IntGetVazba(a[0], bool.Parse(a[1]), s, a[3]), s => new GIntddav().IntGetVazba(a[0], bool.Parse(a[1]), s, a[3]))
        : Segment(a[1], s => new GIntddav().IntGetVazba(a[0], s, Arg(a, 2)), s => new GIntddav().IntGetVazba(a[0], s, Arg(a, 2)))),
      ["IntTryGetVazba"] = a => Print(a.Length == 4
        ? Segment(a[2], s => new GIntddav().IntTryGetVazba(a[0], bool.Parse(a[1]), s, a[3]), s => new GIntddav().IntTryGetVazba(a[0], bool.Parse(a[1]), s, a[3]))
        : Segment(a[1], s => new GIntddav().IntTryGetVazba(a[0], s, Arg(a, 2)), s => new GIntddav().IntTryGetVazba(a[0], s, Arg(a, 2)))),
      // <idInterni> <idExterni> <segment> [ixsExt]
      ["IntNewVazba"] = a => Segment(a[2], s => { new GIntddav().IntNewVazba(a[0], a[1], s, Arg(a, 3)); return 0; }, s => { new GIntddav().IntNewVazba(a[0], a[1], s, Arg(a, 3)); return 0; }),
      ["IntUpdateVazba"] = a => Segment(a[2], s => { new GIntddav().IntUpdateVazba(a[0], a[1], s, Arg(a, 3)); return 0; }, s => { new GIntddav().IntUpdateVazba(a[0], a[1], s, Arg(a, 3)); return 0; }),
      ["ExistujeExterniSystem"] = a => Console.WriteLine(new GIntsext().ExistujeExterniSystem(a[0], bool.Parse(a[1]))),
      // ABOK: <url> <certHash> <aibUrl> <aibDomain> <aibUser> <aibPassword> <debugDir>, then the method's own.
      ["LoadDavka"] = a =>
      {
        // Every ABOK command takes seven connection arguments, then idKlienta at index 7 and a
        // yyyy-MM-dd date at index 8, then the rest of the method's own parameters. Calls go
        // through the IGAbok interface.
        string sResult;
        ((IGAbok)new GAbok()).LoadDavka(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], Datum(a[8]), int.Parse(a[9]), a[10], a[11], a[12], out sResult);
        Console.WriteLine(sResult);
      },
      ["GetProtokol"] = a =>
      {
        string sStavDavky;
        int iPocetChyb;
        ((IGAbok)new GAbok()).GetProtokol(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], Datum(a[8]), int.Parse(a[9]), a[10], a[11], out sStavDavky, out iPocetChyb);
        // The batch state and the error count are printed on separate lines in that order.
        Console.WriteLine(sStavDavky);
        Console.WriteLine(iPocetChyb);
      },
      ["GetVypis"] = a => ((IGAbok)new GAbok()).GetVypis(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], Datum(a[8]), a[9], a[10], a[11]),
      // <prefix>, e.g. http://127.0.0.1:8090/aib/: serves <prefix>cnb/cnb.asmx until Enter or the end of input.
      ["AibRelay"] = a =>
      {
        // Disposing the relay closes its listener, which ends the accept chain.
        using (GAibRelay oRelay = new GAibRelay(a[0]))
        {
          oRelay.Start();
          Console.WriteLine("AIB relay on " + a[0]);
          // Enter stops the relay. If input ends instead, ReadLine returns null and the thread
          // sleeps forever, so the relay keeps serving until the process is killed.
          if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
      },
      // Bank gateway: <ixsOap> <inputPath> <debugDir> <outputPath>
      ["GetAccountStatements"] = a => new GBankGateway().GetAccountStatements(a[0], a[1], a[2], a[3]),
      ["GetAccountBalance"] = a => new GBankGateway().GetAccountBalance(a[0], a[1], a[2], a[3]),
      ["CreatePayBatch"] = a => new GBankGateway().CreatePayBatch(a[0], a[1], a[2], a[3]),
      ["AuthorizePayBatch"] = a =>
      {
        string sBrowserUrl;
        // new Uri needs an absolute URI here and throws UriFormatException otherwise, which ends
        // in exit code 1.
        new GBankGateway().AuthorizePayBatch(a[0], a[1], a[2], a[3], new Uri(a[4]), out sBrowserUrl);
        // A null browser URL is printed as the word Null.
        Console.WriteLine(sBrowserUrl ?? "Null");
      },
      ["StatusPayBatch"] = a => new GBankGateway().StatusPayBatch(a[0], a[1], a[2], a[3]),
      ["PayCapabilities"] = a => new GBankGateway().PayCapabilities(a[0], a[1], a[2], a[3]),
      // Inventory: <inputPath> <outputPath>
      ["Export"] = a => new GInventarizuj().Export(a[0], a[1]),
      ["Import"] = a => new GInventarizuj().Import(a[0], a[1]),
      // Token library: SignMessage <in> <out>, EncryptMessage <thumbprint> <in> <out>, DecryptMessage <in> <out>
      ["SignMessage"] = a => Token(a[0], a[1], (GDatabankingSecurity s, ref byte[] m) => s.SignMessage(ref m)),
      ["EncryptMessage"] = a => Token(a[1], a[2], (GDatabankingSecurity s, ref byte[] m) => s.EncryptMessage(new GCertStore().GetCertByTPrintFromAllStores(a[0]), ref m)),
      ["DecryptMessage"] = a => Token(a[0], a[1], (GDatabankingSecurity s, ref byte[] m) => s.DecryptMessage(ref m)),
      // <lic> <ico> <ucs> <uus> <zmenu_prov>: a new request id, in a transaction that the host commits.
      ["BucGetReqId"] = a =>
      {
        GDatabase oDatabase = GDatabase.ActiveDatabase;
        try
        {
          // Commit is reached only when Execute succeeds. If Execute throws, the finally block
          // disconnects without committing and the request id is not printed.
          oDatabase.BeginTransaction();
          gspg_bucgetreqid oProc = new gspg_bucgetreqid(oDatabase);
          oProc.SetInParams(a[0], a[1], a[2], a[3], a[4]);
          oProc.Execute();
          oDatabase.Commit();
          Console.WriteLine(oProc.v_req_id);
        }
        finally
        {
          oDatabase.Disconnect();
        }
      },
    };

    /// <summary>Argument na pozici, nebo null, když chybí.</summary>
    private static GString Arg(string[] args, int index) => index < args.Length ? (GString)args[index] : null;

    /// <summary>Segment podle názvu ve výčtu SegmentEnum, jinak jako řetězec segmentu.</summary>
    private static T Segment<T>(string segment, Func<SegmentEnum, T> byEnum, Func<string, T> byString)
    {
      SegmentEnum eSegment;
      // Names match ignoring case, so ORJ selects SegmentEnum.Orj. TryParse also accepts numbers:
      // 3 selects Ginspod, while 99 parses but is not defined and falls to the string form, as
      // does any other unknown name. The two lambdas passed by callers have the same text but bind
      // to different overloads because of the type of s.
      return Enum.TryParse(segment, true, out eSegment) && Enum.IsDefined(typeof(SegmentEnum), eSegment) ? byEnum(eSegment) : byString(segment);
    }

    /// <summary>
    /// The message is passed by ref so that a job can replace the whole byte array with its signed,
    /// encrypted or decrypted result.
    /// </summary>
    private delegate void TokenJob(GDatabankingSecurity security, ref byte[] message);

    /// <summary>Zpracuje soubor knihovnou tokenu: Initialize, Login, úloha, zápis, Dispose.</summary>
    private static void Token(string inputPath, string outputPath, TokenJob job)
    {
      using (GDatabankingSecurity oSecurity = new GDatabankingSecurity())
      {
        // Initialize and Login must both run, in this order, before the job touches the token
        // library.
        oSecurity.Initialize();
        oSecurity.Login();
        byte[] abMessage = File.ReadAllBytes(inputPath);
        job(oSecurity, ref abMessage);
        // The output file is written only when the job returns normally. The using block disposes
        // the library even on failure.
        File.WriteAllBytes(outputPath, abMessage);
      }
    }

    /// <summary>
    /// Only the exact yyyy-MM-dd form with the invariant culture is accepted. Any other form throws
    /// FormatException.
    /// </summary>
    private static DateTime Datum(string value) => DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// A GString holding null is printed as the word Null, so it can be told apart from an empty
    /// string.
    /// </summary>
    private static void Print(GString value) => Console.WriteLine(value.IsNull ? "Null" : value.Value);

    public static int Main(string[] args)
    {
      Action<string[]> oCommand;
      // With no arguments or an unknown command name, Main prints usage listing every command key
      // and returns 2 without registering anything.
      if (args.Length == 0 || !m_oCommands.TryGetValue(args[0], out oCommand))
      {
        Console.Error.WriteLine("Usage: Telvovio.Int.Host.exe <command> <arguments in the method's order>; commands: " + string.Join(", ", m_oCommands.Keys));
        return 2;
      }
      try
      {
        // The connectors that the service catalog hands to the logic: stand-ins named by the settings.
        GServiceCatalog.Register<IGKonektorBankGateway>(new GBankGatewayStandIn(ConfigurationManager.AppSettings["BankLedger"], ConfigurationManager.AppSettings["BankData"], ConfigurationManager.AppSettings["BankAuthorizeUrl"]));
        // Registration is keyed by interface type and replaces any earlier entry. It runs for
        // every command, so a setting missing from App.config reaches the connector as null.
        GServiceCatalog.Register<Telvovio.Support.ExtData.IGInventarizuj>(new GInventarizujStandIn(ConfigurationManager.AppSettings["InventoryData"]));
        string[] asArgs = new string[args.Length - 1];
        // The command name is dropped, so handlers index their own arguments from zero.
        Array.Copy(args, 1, asArgs, 0, asArgs.Length);
        oCommand(asArgs);
        return 0;
      }
      catch (Exception ex)
      {
        // + binds tighter than ??, so the text is the LongMessage of a GException when that is not
        // null, and otherwise the type name followed by a colon and the message.
        Console.Error.WriteLine((ex as GException)?.LongMessage ?? ex.GetType().Name + ": " + ex.Message);
        return 1;
      }
    }
  }
}
