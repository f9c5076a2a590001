/*
 * Runs bank-gateway operations as file-to-file calls. Each public method reads a request of its
 * own type from inputPath with Serializer and stamps it with the caller's ixsOap. It then sends
 * the request through the IGKonektorBankGateway that GServiceCatalog.Mediate returns for this
 * instance. A GException that wraps a GExternalApiException is not raised to the caller; its
 * Problem is written to the output file instead, and every other exception is rethrown. On success
 * the response is serialized to the output path, except for statements, where each returned stream
 * is copied to a file. When the output path is an existing directory, a fixed file name is
 * appended: Balance.json, Pay.json, or Statement.json on the statement error path.
 */
namespace Telvovio.Int.Server
{
    using Telvovio.General;
    using Telvovio.General.ApplicationInterface;
    using Telvovio.General.ApplicationServer;
    using Telvovio.Int.Interface;
    using Telvovio.Support.ExtData;
    using System;
    using System.IO;
    using System.Reflection;

    public class GBankGateway : GAppLogic, IGBankGateway, IGAppLogic, IGObject, IGExternalLogicConfigProvider
    {
        /// <summary>
        /// Resolves to the assembly that defines GBankGateway.
        /// </summary>
        private static Assembly ThisAssembly => typeof(GBankGateway).Assembly;

        /// <summary>
        /// Builds a new configuration object tied to this instance on every call, with Faze set
        /// from ApplicationInfo.Revize and AIB_Enabled switched off.
        /// </summary>
        GAppLogicExternalConfiguration IGExternalLogicConfigProvider.CreateConfig() => new GAppLogicExternalConfiguration(this) { Faze = ApplicationInfo.Revize, AIB_Enabled = false };

        /// <summary>
        /// Fetches statements for the request in inputPath and writes each returned stream to disk.
        /// outputPath may name a file, or a folder ending in a separator; a folder turns on
        /// generated names for streams without a ShortName.
        /// </summary>
        public void GetAccountStatements(string ixsOap, string inputPath, string debugDir, string outputPath)
        {
            GBankGatewayStatementRequest statementRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                // If the file holds another type, the as cast gives null and the next line throws
                // NullReferenceException.
                statementRequest = Serializer.Deserialize(reader, typeof(GBankGatewayStatementRequest)) as GBankGatewayStatementRequest;
            }

            statementRequest.IxsOap = ixsOap;
            // When DatOd and DatDo fall on the same day, DatDo moves to the following day, so the
            // two dates never match when the request is sent.
            if (statementRequest.DatDo == statementRequest.DatOd)
            {
                statementRequest.DatDo = statementRequest.DatDo.AddDays(1);
            }

            GBankGatewayStatementResponse result;
            try
            {
                // The connector is asked for again on every call, with default secrets, and its
                // result is used only if this returns without an exception.
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).Statement(statementRequest);
            }
            catch (GException ex)
            {
                // Only a wrapped GExternalApiException is turned into output. GetInnerException
                // gives null when none is wrapped, and then throw; rethrows the original exception
                // with its stack trace.
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    // Only this error branch maps a directory to Statement.json; the success path
                    // below uses outputPath as given.
                    if (Directory.Exists(outputPath))
                        outputPath = Path.Combine(outputPath, "Statement.json");
                    // File.CreateText replaces any existing file, so the problem report overwrites
                    // earlier output at that path.
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    return;
                }
                throw;
            }
            // suf numbers generated names from 1 and advances only when a generated name is used,
            // so streams with a ShortName leave no gap. Example: account 123/0800 with suf 2 gives
            // 123-0800_, then DatOd and DatDo as yyyyMMdd, then the Format, then _2.
            int suf = 1;
            try
            {
                foreach (var stream in result.Streams)
                {
                    // Each stream's file is resolved from the caller's output path, so a stream never
                    // lands in the file of the stream before it.
                    string filePath = outputPath;
                    // The folder is cut from outputPath as text. For out/report.txt it is out, and
                    // for a directory path without a trailing separator it is that directory's
                    // parent.
                    if (stream.ShortName != null)
                    {
                        // The stream's own name is used inside the folder of the output path.
                        // CombineInFolder throws if that name resolves outside the folder.
                        filePath = CombineInFolder(Path.GetDirectoryName(outputPath), stream.ShortName);
                    }
                    else if (Path.GetFileName(outputPath) == string.Empty)
                    {
                        // The account's '/' and the dates are kept out of the name's path separators.
                        filePath = Path.Combine(Path.GetDirectoryName(outputPath) ?? string.Empty, string.Format("{0}_{1:yyyyMMdd}_{2:yyyyMMdd}_{3}_{4}", statementRequest.Account?.ToString().Replace('/', '-'), statementRequest.DatOd, statementRequest.DatDo, statementRequest.Format, suf++));
                    }

                    // Each stream's data is opened, copied to filePath by GIOSupport.StreamToFile
                    // and closed before the next stream starts.
                    using (var stm = stream.GetStream())
                    {
                        GIOSupport.StreamToFile(stm, filePath);
                    }
                }
            }
            finally
            {
                // The streams are released after every stream has been copied, and also when one fails.
                result.Streams.Dispose();
            }
        }

        /// <summary>
        /// Checks that fileName stays inside folder once .. segments and rooted names are resolved,
        /// then returns the unresolved combination, so a relative folder stays relative. Example:
        /// with folder out, ..\x.txt resolves above out and throws, while sub\x.txt passes and
        /// returns out\sub\x.txt.
        /// </summary>
        private static string CombineInFolder(string folder, string fileName)
        {
            // A null or empty folder means the current directory, and the path returned is then
            // fileName alone.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator keeps a sibling such as C:\outside from passing as inside
            // C:\out through a shared prefix.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            // Case is ignored here, so OUT\x and out\x both count as inside out.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Stream name points outside the output folder: " + fileName);
            return Path.Combine(folder ?? string.Empty, fileName);
        }

        /// <summary>
        /// Here the directory is mapped to Balance.json before anything else, so both the problem
        /// report and the response go to the same file.
        /// </summary>
        public void GetAccountBalance(string ixsOap, string inputPath, string debugDir, string outputPath)
        {
            if (Directory.Exists(outputPath))
                outputPath = Path.Combine(outputPath, "Balance.json");

            GBankGatewayAccountBalanceRequest balanceRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                balanceRequest = Serializer.Deserialize(reader, typeof(GBankGatewayAccountBalanceRequest)) as GBankGatewayAccountBalanceRequest;
            }

            balanceRequest.IxsOap = ixsOap;

            GBankGatewayAccountBalanceResponse result;
            try
            {
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).AccountBalance(balanceRequest);
            }
            catch (GException ex)
            {
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    return;
                }
                throw;
            }

            using (var writer = File.CreateText(outputPath))
            {
                Serializer.Serialize(writer, result);
                writer.Flush();
            }
        }

        /// <summary>
        /// Sends the payment request as a new batch. The input is read before outputPath is mapped
        /// to Pay.json, so an unreadable input fails before the output path is looked at.
        /// </summary>
        public void CreatePayBatch(string ixsOap, string inputPath, string debugDir, string outputPath)
        {
            GBankGatewayPaymentRequest paymentRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                paymentRequest = Serializer.Deserialize(reader, typeof(GBankGatewayPaymentRequest)) as GBankGatewayPaymentRequest;
            }

            paymentRequest.IxsOap = ixsOap;

            if (Directory.Exists(outputPath))
                outputPath = Path.Combine(outputPath, "Pay.json");

            GBankGatewayPaymentResponse result;
            try
            {
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).CreatePayBatch(paymentRequest);
            }
            catch (GException ex)
            {
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    return;
                }
                throw;
            }

            using (var writer = File.CreateText(outputPath))
            {
                Serializer.Serialize(writer, result);
                writer.Flush();
            }
        }

        /// <summary>
        /// Works like CreatePayBatch, but also passes callbackUri as the request's RedirectUrl and
        /// returns the response's browser address through browserUrl.
        /// </summary>
        public void AuthorizePayBatch(string ixsOap, string inputPath, string debugDir, string outputPath, Uri callbackUri, out string browserUrl)
        {
            if (Directory.Exists(outputPath))
                outputPath = Path.Combine(outputPath, "Pay.json");

            GBankGatewayPaymentRequest paymentRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                paymentRequest = Serializer.Deserialize(reader, typeof(GBankGatewayPaymentRequest)) as GBankGatewayPaymentRequest;
            }

            paymentRequest.IxsOap = ixsOap;
            // callbackUri must not be null; calling ToString on null throws NullReferenceException
            // before any request is sent.
            paymentRequest.RedirectUrl = callbackUri.ToString();

            GBankGatewayPaymentResponse result;
            try
            {
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).AuthorizePayBatch(paymentRequest);
            }
            catch (GException ex)
            {
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    // An out parameter must be assigned on every normal return, so the problem
                    // path reports null instead of an address.
                    browserUrl = null;
                    return;
                }
                throw;
            }

            // browserUrl is set from the trimmed BrowserUrl value before the response is written
            // to outputPath.
            browserUrl = result.BrowserUrl.BaseValueTrimmed;
            using (var writer = File.CreateText(outputPath))
            {
                Serializer.Serialize(writer, result);
                writer.Flush();
            }
        }

        /// <summary>
        /// Queries the state of a payment batch with the same request type as CreatePayBatch and
        /// AuthorizePayBatch. It also uses the same default Pay.json, so a status call into a
        /// folder overwrites earlier batch output there.
        /// </summary>
        public void StatusPayBatch(string ixsOap, string inputPath, string debugDir, string outputPath)
        {
            if (Directory.Exists(outputPath))
                outputPath = Path.Combine(outputPath, "Pay.json");

            GBankGatewayPaymentRequest paymentRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                paymentRequest = Serializer.Deserialize(reader, typeof(GBankGatewayPaymentRequest)) as GBankGatewayPaymentRequest;
            }

            paymentRequest.IxsOap = ixsOap;

            GBankGatewayPaymentResponse result;
            try
            {
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).StatusPayBatch(paymentRequest);
            }
            catch (GException ex)
            {
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    return;
                }
                throw;
            }

            using (var writer = File.CreateText(outputPath))
            {
                Serializer.Serialize(writer, result);
                writer.Flush();
            }
        }

        /// <summary>
        /// Also defaults to Pay.json in a folder, so its capabilities response shares that file
        /// name with the payment batch calls and replaces their output in the same folder.
        /// </summary>
        public void PayCapabilities(string ixsOap, string inputPath, string debugDir, string outputPath)
        {
            if (Directory.Exists(outputPath))
                outputPath = Path.Combine(outputPath, "Pay.json");

            GBankGatewayPayCapabilitiesRequest capabilitiesRequest = null;
            using (var reader = File.OpenText(inputPath))
            {
                capabilitiesRequest = Serializer.Deserialize(reader, typeof(GBankGatewayPayCapabilitiesRequest)) as GBankGatewayPayCapabilitiesRequest;
            }

            capabilitiesRequest.IxsOap = ixsOap;

            GBankGatewayPayCapabilitiesResponse result;
            try
            {
                result = GServiceCatalog.Mediate<IGKonektorBankGateway>(this, default(GAibRequestSecrets)).PayCapabilities(capabilitiesRequest);
            }
            catch (GException ex)
            {
                GExternalApiException apiException = (GExternalApiException)ex.GetInnerException(typeof(GExternalApiException));
                if (apiException != null)
                {
                    using (var writer = File.CreateText(outputPath))
                    {
                        Serializer.Serialize(writer, apiException.Problem);
                        writer.Flush();
                    }
                    return;
                }
                throw;
            }

            using (var writer = File.CreateText(outputPath))
            {
                Serializer.Serialize(writer, result);
                writer.Flush();
            }
        }
    }
}
