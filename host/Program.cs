using System;
using System.Collections.Generic;
using Telvovio.General;
using Telvovio.Int.Server;

namespace Telvovio.Int.Host
{
  /// <summary>
  /// Hostitel: dělá za aplikační server to, co potřebují logické třídy. Každý příkaz je pojmenován
  /// po metodě, argumenty jdou v jejím pořadí; vypíše návratovou hodnotu a výstupní hodnoty.
  /// </summary>
  public static class Program
  {
    private static readonly Dictionary<string, Action<string[]>> m_oCommands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase)
    {
      ["VypocetCrc"] = a =>
      {
        string sCrcDavka;
        Console.WriteLine(GIntDnpCrc.VypocetCrc(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]), a[3], out sCrcDavka));
        Console.WriteLine(sCrcDavka);
      },
      ["KontrolaCrc"] = a => Console.WriteLine(GIntDnpCrc.KontrolaCrc(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]), a[3])),
    };

    public static int Main(string[] args)
    {
      Action<string[]> oCommand;
      if (args.Length == 0 || !m_oCommands.TryGetValue(args[0], out oCommand))
      {
        Console.Error.WriteLine("Usage: Telvovio.Int.Host.exe <command> <arguments in the method's order>; commands: " + string.Join(", ", m_oCommands.Keys));
        return 2;
      }
      try
      {
        string[] asArgs = new string[args.Length - 1];
        Array.Copy(args, 1, asArgs, 0, asArgs.Length);
        oCommand(asArgs);
        return 0;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine((ex as GException)?.LongMessage ?? ex.GetType().Name + ": " + ex.Message);
        return 1;
      }
    }
  }
}
