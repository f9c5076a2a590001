/*
 * Implements Export and Import by reading a JSON request from one file, passing it to the
 * IGInventarizuj service of Telvovio.Support.ExtData obtained through GServiceCatalog.Mediate, and
 * writing the service's response as JSON to a second file. Both methods run the same steps in
 * order: validate and normalise the paths, read the request, call the service, then write the
 * response. Any failure, including the argument checks, is rethrown as one GException per method
 * with the cause attached.
 */
using System;

using System.IO;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Interface;
using Telvovio.Support.ExtData;

using Newtonsoft.Json;
// Writer ani Reader nemaji tu ocekavanou .Dispose(), je to realizvano pres Using, viz. (1)

namespace Telvovio.Int.Server
{
    /// <summary>
    /// Serverova rada bezici v proceduralni logice. Je volana z SWP.
    /// </summary>
    public class GInventarizuj : GAppLogic, Telvovio.Int.Interface.IGInventarizuj
    {
        private static System.Reflection.Assembly ThisAssembly { get { return typeof(GInventarizuj).Assembly; } }

        #region IGInventarizuj Members

        /// <summary>
        /// Both paths are trimmed, must be non-empty, and are made absolute. The input file and the
        /// output's parent directory must already exist.
        /// </summary>
        public void Export(string inputPath, string outputPath)
        {
            try
            {
                if ((inputPath = inputPath.NotNullTrimmed()) == string.Empty)
                    throw new GArgumentException(23200114/*GIntErrors.ArgNotSet*/, "inputPath");
                if ((outputPath = outputPath.NotNullTrimmed()) == string.Empty)
                    throw new GArgumentException(23200115/*GIntErrors.ArgNotSet*/, "outputPath");

                if (!File.Exists(inputPath = Path.GetFullPath(inputPath)))
                    throw new GException(23200116/*GIntErrors.InputNotExists*/, ThisAssembly, inputPath);
                if (!Directory.Exists(Path.GetDirectoryName(outputPath = Path.GetFullPath(outputPath))))
                    throw new GException(23200117/*GIntErrors.OutputNoBase*/, ThisAssembly, Path.GetDirectoryName(outputPath));

                GInventarizujExportRequest request = null;
                GInventarizujExportResponse response;

                // The reader is closed before the service call, so the input file is not held open
                // during it.
                using (StreamReader reader = File.OpenText(inputPath)) //(1)
                {
                    // A JSON null literal deserializes to null, and that null request is passed to
                    // the service unchanged.
                    request = JsonSerializer.CreateDefault().Deserialize(reader, typeof(GInventarizujExportRequest)) as GInventarizujExportRequest;
                } // (1)

                response = GServiceCatalog.Mediate<Telvovio.Support.ExtData.IGInventarizuj>(this, default(GAibRequestSecrets)).Export(request);

                // The output file is created or overwritten only after the service returns, so a
                // failed call leaves any existing output file untouched.
                using (StreamWriter writer = File.CreateText(outputPath)) //(1)
                {
                    JsonSerializer.CreateDefault().Serialize(writer, response);
                    writer.Flush();
                } //(1)
            }
            catch (Exception ex)
            {
                // Validation, file, JSON and service errors are all wrapped the same way.
                throw new GException(23200112/*GIntErrors.FailInvenExport*/, ThisAssembly, ex);
            }
        }

        public void Import(string inputPath, string outputPath)
        {
            try
            {
                if ((inputPath = inputPath.NotNullTrimmed()) == string.Empty)
                    throw new GArgumentException(23200118/*GIntErrors.ArgNotSet*/, "inputPath");
                if ((outputPath = outputPath.NotNullTrimmed()) == string.Empty)
                    throw new GArgumentException(23200119/*GIntErrors.ArgNotSet*/, "outputPath");

                // Import reports a missing input file or output directory under its own code and
                // also passes the matching Export code.
                if (!File.Exists(inputPath = Path.GetFullPath(inputPath)))
                    throw new GException(23200120/*GIntErrors.InputNotExists*/, 23200116/*GIntErrors.InputNotExists*/, ThisAssembly, inputPath);
                if (!Directory.Exists(Path.GetDirectoryName(outputPath = Path.GetFullPath(outputPath))))
                    throw new GException(23200121/*GIntErrors.OutputNoBase*/, 23200117/*GIntErrors.OutputNoBase*/, ThisAssembly, Path.GetDirectoryName(outputPath));

                GInventarizujImportRequest request = null;
                GInventarizujImportResponse response;

                using (StreamReader reader = File.OpenText(inputPath)) //(1)
                {
                    request = JsonSerializer.CreateDefault().Deserialize(reader, typeof(GInventarizujImportRequest)) as GInventarizujImportRequest;
                } // (1)

                response = GServiceCatalog.Mediate<Telvovio.Support.ExtData.IGInventarizuj>(this, default(GAibRequestSecrets)).Import(request);

                using (StreamWriter writer = File.CreateText(outputPath)) //(1)
                {
                    JsonSerializer.CreateDefault().Serialize(writer, response);
                    writer.Flush();
                } //(1)
            }
            catch (Exception ex)
            {
                throw new GException(23200113/*GIntErrors.FailInvenImport*/, ThisAssembly, ex);
            }
        }

        #endregion
    }
}
