/*
 * Declares the bank gateway and inventory interfaces. The host's commands call their methods with
 * file paths passed positionally, in the parameter order shown here.
 */
using System;

namespace Telvovio.Int.Interface
{
  /// <summary>Rozhraní platební brány banky.</summary>
  public interface IGBankGateway
  {
    void GetAccountStatements(string ixsOap, string inputPath, string debugDir, string outputPath);
    void GetAccountBalance(string ixsOap, string inputPath, string debugDir, string outputPath);
    void CreatePayBatch(string ixsOap, string inputPath, string debugDir, string outputPath);
    /// <summary>
    /// Unlike the other gateway methods, this one also takes a callback Uri and returns a browser
    /// URL through an out parameter. The host prints that URL, or the word Null when it is null.
    /// </summary>
    void AuthorizePayBatch(string ixsOap, string inputPath, string debugDir, string outputPath, Uri callbackUri, out string browserUrl);
    void StatusPayBatch(string ixsOap, string inputPath, string debugDir, string outputPath);
    void PayCapabilities(string ixsOap, string inputPath, string debugDir, string outputPath);
  }

  /// <summary>Rozhraní inventarizace.</summary>
  public interface IGInventarizuj
  {
    void Export(string inputPath, string outputPath);
    void Import(string inputPath, string outputPath);
  }
}
