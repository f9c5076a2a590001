/*
 * Calls a remote SOAP web service for three operations: reading a batch protocol, reading a
 * statement, and uploading a batch. The service is reached either directly or wrapped for a relay
 * endpoint. Each interface method calls Initialize to store the operation, URLs, credentials and
 * debug directory in instance fields. It then builds a typed request, serializes it into a SOAP
 * envelope in memory, posts it over HTTP, finds and deserializes the typed response, and writes
 * its payloads to files or out parameters. The public InvokeAbokWebServiceAIB is the relay side:
 * it forwards a ready XML element directly and returns the raw body element. Because the
 * operation, URLs and trace prefix live in shared fields, Initialize must run before any
 * serialization or invocation, and one instance serves one call at a time.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using NLog;
using Telvovio.General;
using Telvovio.General.ApplicationInterface;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Interface;
using static Telvovio.Int.Interface.GAbokCommon;
using Telvovio.Security.Service;

namespace Telvovio.Int.Server
{
    /// <summary>
    /// Obchodní vrstva systému ABOK
    /// <para xml:lang="en">Business layer of "ABOK" system</para>
    /// </summary>
    public class GAbok : GAppLogic, Telvovio.Int.Interface.IGAbok
    {
        #region Constants
        /// <summary>
        /// Appended in Initialize to a relay URL that does not already end with it, so callers may
        /// pass only the relay's base address. The check lowercases the URL first, so the suffix
        /// matches in any case.
        /// </summary>
        private const string m_casAibUrlSuffix = "cnb/cnb.asmx";
        /// <summary>
        /// Used as the SOAPAction header for every relay call. A direct call uses the lower-camel
        /// method name instead.
        /// </summary>
        private const string m_casAibSoapAction = "http://www.telvovio.example/invokeAbokWebService";
        #endregion

        #region Private Fields
        private static readonly Logger NLog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by Initialize and read by MethodName, TraceFileNamePrefix and MethodResponseType, so
        /// all three describe the most recently initialized call.
        /// </summary>
        private AbokMethod m_eMethod;
        #endregion

        #region Inner Data Types
        /// <summary>
        /// Initialize rejects Unknown. The other member names double as message element names:
        /// InvokeAbokWebServiceAIB parses them from an incoming root element, and their lower-camel
        /// forms serve as SOAPAction values and response element names.
        /// </summary>
        private enum AbokMethod
        {
            Unknown,
            GetProtokol,  
            GetVypis,
            LoadDavka
        }
        #endregion

        #region Properties
        private static Assembly ThisAssembly => typeof(GAbok).Assembly;
        #endregion

        #region Parameters

        private string m_sUrl = string.Empty;
        private string m_sDebugDir = string.Empty;
        private string m_sTraceFileNamePrefix = string.Empty;
        private string m_sAibUrl = string.Empty;
        private string m_sAibDomain = string.Empty;
        private string m_sAibUser = string.Empty;
        private string m_sAibPassword = string.Empty;
        private string m_sCertHash = string.Empty;
        private bool m_bUseAib = false;
        private GCertificate m_oCertificate;
        private GHTTPProxy m_oHttpProxy;
        
        private string Url => m_sUrl;
        private string DebugDir => m_sDebugDir;
        private AbokMethod Method => m_eMethod;
        private string MethodName
        {
            get
            {
                // Lowercases only the first character of the enum name, so GetVypis becomes
                // getVypis. The result is used as the direct SOAPAction header and in error texts.
                string sMethodName = Enum.GetName(typeof(AbokMethod), Method);
                return sMethodName.Substring(0, 1).ToLower() + sMethodName.Substring(1);
            }
        }

        private bool UseAib => m_bUseAib;
        private string AibUrl => m_sAibUrl;
        private string AibDomain => m_sAibDomain;
        private string AibUser => m_sAibUser;
        private string AibPassword => m_sAibPassword;
        private string CertHash => m_sCertHash;

        private GCertificate Certificate
        {
            get
            {
                // Looks the certificate up by thumbprint only when none is cached or supplied and
                // a hash is configured; the result then stays in the field. With an empty hash and
                // nothing supplied, it stays null and the request carries no client certificate.
                if ((m_oCertificate == null) && (CertHash != string.Empty)) m_oCertificate = GetCertificate();
                return m_oCertificate;
            }
        }
        private GHTTPProxy HttpProxy => m_oHttpProxy;
       
        private string TraceFileNamePrefix
        {
            get
            {
                // Built lazily once per call, because Initialize resets the field to empty. As a
                // result, the request, response and fault dumps of one call share the same prefix:
                // "Abok.", the enum name, then date, time and milliseconds, each followed by a
                // dot.
                if (m_sTraceFileNamePrefix == string.Empty)
                {
                    m_sTraceFileNamePrefix = "Abok." + Enum.GetName(typeof(AbokMethod), Method) + DateTime.Now.ToString(".yyMMdd.HHmmss.fff.");
                }

                return m_sTraceFileNamePrefix;
            }
        }

        private XmlSerializerNamespaces SerializerNamespaces
        {
            get
            {
                // A fresh set is built on each access. It binds the prefix "cnb" to the message
                // namespace so the serialized payload uses that prefix rather than a generated
                // one.
                XmlSerializerNamespaces xmlnsSerializerNamespaces = new XmlSerializerNamespaces();
                xmlnsSerializerNamespaces.Add("cnb", GAbokCommon.MessageNamespace);

                return xmlnsSerializerNamespaces;
            }
        }

        private Type MethodResponseType
        {
            get
            {
                Type typeResponseType = null;
                // Unknown falls through and yields null. Initialize refuses Unknown before any
                // request is built, so this is never reached with Unknown.
                switch(Method)
                {
                    case AbokMethod.GetProtokol : typeResponseType = typeof(GetProtokolResponse); break;
                    case AbokMethod.GetVypis : typeResponseType = typeof(GetVypisResponse); break;
                    case AbokMethod.LoadDavka : typeResponseType = typeof(LoadDavkaResponse); break;
                }
                
                return typeResponseType;
            }
        }
        #endregion

        #region Methods
        #region IGAbok Implementation
        /// <summary>
        /// Runs the whole pipeline: initialize, build, serialize, send, parse, store. Any failure,
        /// including errors already wrapped by the inner steps, is wrapped once more under this
        /// operation's code.
        /// </summary>
        void Interface.IGAbok.GetProtokol(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, int cislo, string txtPath, string csvPath, out string stavDavky, out int pocetChyb)
        {
            // Declared outside the try so that finally can close whichever streams were created
            // before a failure.
            Stream requestStream = null, responseStream = null;
            try
            {
                Initialize(AbokMethod.GetProtokol, url, certHash, aibUrl, aibDomain, aibUser, aibPassword, debugDir);
                GetProtokol getProtokol = ObtainGetProtokolRequestData(idKlienta, datum, cislo);
                requestStream = SerializeRequestData(getProtokol);
                responseStream = InvokeAbokService(requestStream);
                // DeserializeSoapMessage has already checked the object against
                // MethodResponseType, so this cast matches the expected type.
                GetProtokolResponse getProtokolResponse = DeserializeResponseData(responseStream) as GetProtokolResponse;
                ProcessGetProtokolResponseData(getProtokolResponse, txtPath, csvPath, out stavDavky, out pocetChyb);
            }
            catch (Exception oException)
            {
                throw new GException(23200085, ThisAssembly, oException);
            }
            finally
            {
                if (requestStream != null) requestStream.Close();
                if (responseStream != null) responseStream.Close();
            }
        }

        void Interface.IGAbok.GetVypis(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, string rezim, string vypisPath, string znackaPath)
        {
            Stream requestStream = null, responseStream = null;
            try
            {
                // Same pipeline as GetProtokol, but the results are only written to the two file
                // paths; there are no out values.
                Initialize(AbokMethod.GetVypis, url, certHash, aibUrl, aibDomain, aibUser, aibPassword, debugDir);
                GetVypis getVypis = ObtainGetVypisRequestData(idKlienta, datum, rezim);
                requestStream = SerializeRequestData(getVypis);
                responseStream = InvokeAbokService(requestStream);
                GetVypisResponse getVypisResponse = DeserializeResponseData(responseStream) as GetVypisResponse;
                ProcessGetVypisResponseData(getVypisResponse, vypisPath, znackaPath);
            }
            catch (Exception oException)
            {
                throw new GException(23200086, ThisAssembly, oException);
            }
            finally
            {
                if (requestStream != null) requestStream.Close();
                if (responseStream != null) responseStream.Close();
            }
        }

        void Interface.IGAbok.LoadDavka(string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, string idKlienta, DateTime datum, int cislo, string davkaPath, string podpis1Path, string podpis2Path, out string result)
        {
            Stream requestStream = null, responseStream = null;
            try
            {
                // Same pipeline. Here the request carries file contents and the service's result
                // text is returned through the out parameter.
                Initialize(AbokMethod.LoadDavka, url, certHash, aibUrl, aibDomain, aibUser, aibPassword, debugDir);
                LoadDavka loadDavka = ObtainLoadDavkaRequestData(idKlienta, datum, cislo, davkaPath, podpis1Path, podpis2Path);
                requestStream = SerializeRequestData(loadDavka);
                responseStream = InvokeAbokService(requestStream);
                LoadDavkaResponse loadDavkaResponse = DeserializeResponseData(responseStream) as LoadDavkaResponse;
                ProcessLoadDavkaResponseData(loadDavkaResponse, out result);
            }
            catch (Exception oException)
            {
                throw new GException(23200087, ThisAssembly, oException);
            }
            finally
            {
                if (requestStream != null) requestStream.Close();
                if (responseStream != null) responseStream.Close();
            }
        }

        #endregion

        #region Basic Operations
        private GetProtokol ObtainGetProtokolRequestData(string idKlienta, DateTime datum, int cislo)
        {
            try
            {
                // Fills only the batch identifier of client id, date and number; no value is
                // validated here.
                GetProtokol oGetProtokol = new GetProtokol();
                oGetProtokol.davkaId = new DavkaId();
                oGetProtokol.davkaId.idKlienta = idKlienta;
                oGetProtokol.davkaId.datum = datum;
                oGetProtokol.davkaId.cislo = cislo;
                return oGetProtokol;
            }
            catch (Exception oException)
            {
                throw new GException(23200088, 23200032, ThisAssembly, oException);
            }
        }

        private void ProcessGetProtokolResponseData(GetProtokolResponse data, string txtPath, string csvPath, out string stavDavky, out int pocetChyb)
        {
            try
            {
                // Defaults are set first, so a null response or missing parts gives an empty
                // status and zero errors instead of an exception.
                stavDavky = string.Empty;
                pocetChyb = 0;

                if (data != null)
                {
                    if (data.protokol != null)
                    {
                        // Each file is written only when its payload is present. A missing payload
                        // therefore leaves whatever already exists at that path untouched.
                        if (data.protokol.protokoltxt != null) GIOSupport.BytesToFile(data.protokol.protokoltxt, txtPath, true);
                        if (data.protokol.protokolcsv != null) GIOSupport.BytesToFile(data.protokol.protokolcsv, csvPath, true);
                        if (data.protokol.stavDavky != null) stavDavky = data.protokol.stavDavky;
                        // The Specified flag tells an absent count apart from a reported zero;
                        // when it is unset, the zero default stays.
                        if (data.protokol.pocetChybSpecified) pocetChyb = Convert.ToInt32(data.protokol.pocetChyb);
                    }
                }
            }
            catch (Exception oException)
            {
                throw new GException(23200089, 23200042, ThisAssembly, oException);
            }
        }

        private GetVypis ObtainGetVypisRequestData(string idKlienta, DateTime datum, string rezim)
        {
            try
            {
                GetVypis oGetVypis = new GetVypis();
                oGetVypis.vypisId = new VypisId();
                oGetVypis.vypisId.idKlienta = idKlienta;
                oGetVypis.vypisId.datum = datum;
                // The mode text is converted through ParseEnum, with rezimType's default value
                // passed as the fallback argument.
                oGetVypis.vypisId.rezim = GCommon.ParseEnum<rezimType>(rezim, true, default(rezimType));
                return oGetVypis;
            }
            catch (Exception oException)
            {
                throw new GException(23200090, 23200032, ThisAssembly, oException);
            }
        }

        private void ProcessGetVypisResponseData(GetVypisResponse data, string vypisPath, string znackaPath)
        {
            try
            {
                if (data != null)
                {
                    if (data.vypis != null)
                    {
                        // The statement and its znacka payload are written independently, so
                        // either file can be produced without the other.
                        if (data.vypis.vypis != null) GIOSupport.BytesToFile(data.vypis.vypis, vypisPath, true);
                        if (data.vypis.znacka != null) GIOSupport.BytesToFile(data.vypis.znacka, znackaPath, true);
                    }
                }
            }
            catch (Exception oException)
            {
                throw new GException(23200091, 23200042, ThisAssembly, oException);
            }
        }

        private LoadDavka ObtainLoadDavkaRequestData(string idKlienta, DateTime datum, int cislo, string davkaPath, string podpis1Path, string podpis2Path)
        {
            try
            {
                LoadDavka oLoadDavka = new LoadDavka();
                oLoadDavka.loadDavkaParam = new LoadDavkaParam();
                oLoadDavka.loadDavkaParam.davkaId = new DavkaId();
                oLoadDavka.loadDavkaParam.davkaId.idKlienta = idKlienta;
                oLoadDavka.loadDavkaParam.davkaId.datum = datum;
                oLoadDavka.loadDavkaParam.davkaId.cislo = cislo;
                // Each file is read only when its path is not blank. A blank path leaves that
                // request field unset instead of raising a file error.
                if (!string.IsNullOrWhiteSpace(davkaPath)) oLoadDavka.loadDavkaParam.davka = GIOSupport.FileToBytes(davkaPath);
                if (!string.IsNullOrWhiteSpace(podpis1Path)) oLoadDavka.loadDavkaParam.podpis1 = GIOSupport.FileToBytes(podpis1Path);
                if (!string.IsNullOrWhiteSpace(podpis2Path)) oLoadDavka.loadDavkaParam.podpis2 = GIOSupport.FileToBytes(podpis2Path);
                return oLoadDavka;
            }
            catch (Exception oException)
            {
                throw new GException(23200092, 23200032, ThisAssembly, oException);
            }
        }

        private void ProcessLoadDavkaResponseData(LoadDavkaResponse data, out string result)
        {
            try
            {
                // No null check is made here. A null response throws inside the try and surfaces
                // as the wrapped exception below.
                result = data.result;
            }
            catch (Exception oException)
            {
                throw new GException(23200093, 23200042, ThisAssembly, oException);
            }
        }

        private Stream SerializeRequestData(object data)
        {
            // Left outside the try, so serialization errors keep their own wrapping and the code
            // below covers only the debug dump.
            Stream dataStream = SerializeSoapMessage(data);
            try
            {
                if (DebugDir != string.Empty)
                {
                    // The dump uses the per-call prefix, for example the prefix followed by
                    // "Request.xml".
                    string sFileName = Path.Combine(DebugDir, TraceFileNamePrefix + "Request.xml");
                    GIOSupport.StreamToFile(dataStream, sFileName, true);
                }
            }
            catch (Exception oException)
            {
                throw new GException(23200094, 23200021, ThisAssembly, oException);
            }

            return dataStream;
        }

        private Stream SerializeSoapMessage(object data)
        {
            try
            {
                // The writer is deliberately not closed, because closing an XmlTextWriter also
                // closes the underlying stream. After Flush, the stream is returned open and
                // positioned at its end.
                MemoryStream msWriter = new MemoryStream();
                XmlTextWriter xtwWriter = new XmlTextWriter(msWriter, Encoding.UTF8);
                xtwWriter.Formatting = Formatting.Indented;
                xtwWriter.Indentation = 4;

                // Envelope sits at depth 0 and Body at depth 1. Direct payloads land at depth 2.
                // In relay mode, the payload lands at depth 4, under invokeAbokWebService (depth
                // 2) and its xml child (depth 3), next to the url and certHash elements.
                xtwWriter.WriteStartElement("soap", "Envelope", GAbokCommon.SoapNamespace);
                xtwWriter.WriteStartElement("Body", GAbokCommon.SoapNamespace);
                if (UseAib == true)
                {
                    xtwWriter.WriteStartElement("invokeAbokWebService", GAbokCommon.AibNamespace);
                    xtwWriter.WriteStartElement("url", GAbokCommon.AibNamespace);
                    xtwWriter.WriteString(Url);
                    xtwWriter.WriteEndElement();
                    xtwWriter.WriteStartElement("certHash", GAbokCommon.AibNamespace);
                    xtwWriter.WriteString(CertHash);
                    xtwWriter.WriteEndElement();
                    xtwWriter.WriteStartElement("xml", GAbokCommon.AibNamespace);
                }

                // An XmlElement, as received on the relay side, is copied verbatim. Any other
                // object goes through XmlSerializer with the message namespace as its default.
                if (data is System.Xml.XmlElement)
                {
                    ((XmlElement)data).WriteTo(xtwWriter);
                }
                else
                {
                    XmlSerializer nsDataSerializer = new XmlSerializer(data.GetType(), GAbokCommon.MessageNamespace);
                    nsDataSerializer.Serialize(xtwWriter, data, SerializerNamespaces);
                }

                if (UseAib == true)
                {
                    // Closes xml and then invokeAbokWebService. The two calls after this block
                    // close Body and Envelope.
                    xtwWriter.WriteEndElement();
                    xtwWriter.WriteEndElement();
                }
                xtwWriter.WriteEndElement();
                xtwWriter.WriteEndElement();
                xtwWriter.Flush();

                return msWriter;
            }
            catch (Exception oException)
            {
                throw new GException(23200095, 23200022, ThisAssembly, oException);
            }
        }

        private object DeserializeResponseData(Stream responseStream)
        {
            XmlTextWriter xtwWriter = null;

            try
            {
                // When debugging is enabled, the response is copied into "Response.xml" with
                // indentation before it is parsed.
                if (DebugDir != string.Empty)
                {
                    string sFileName = Path.Combine(DebugDir, TraceFileNamePrefix + "Response.xml");
                    xtwWriter = new XmlTextWriter(sFileName, Encoding.UTF8);
                    xtwWriter.Formatting = Formatting.Indented;
                    xtwWriter.Indentation = 4;
                    // Rewound first, because the response stream may already have been read to its
                    // end.
                    responseStream.Position = 0;
                    XmlTextReader xtrReader = new XmlTextReader(responseStream);
                    // The false argument copies attributes as they appear without adding defaults.
                    // Reading through the whole document consumes the stream.
                    xtwWriter.WriteNode(xtrReader, false);
                    xtwWriter.Flush();
                }
            }
            catch (Exception oException)
            {
                throw new GException(23200096, 23200021, ThisAssembly, oException);
            }
            finally
            {
                if (xtwWriter != null) xtwWriter.Close();
                // Runs whether or not a dump was made, so parsing always starts at the beginning
                // of the response.
                responseStream.Position = 0;
            }

        return DeserializeSoapMessage(responseStream);
        }

        private object DeserializeSoapMessage(Stream responseStream)
        {
            XmlTextReader xtrReader = null;

            try
            {
                object messageData = null;
                bool bBody = false, bFound = false;
                // Expected payload depth, matching the envelope layout built by
                // SerializeSoapMessage: 2 for direct calls, 4 when relay wrappers surround the
                // payload.
                int iLevel = (UseAib == true) ? 4 : 2;

                xtrReader = new XmlTextReader(responseStream);

                while (xtrReader.Read())
                {
                    if (xtrReader.NodeType == XmlNodeType.Element)
                    {
                        // This check runs before the Body check. Elements before Body, such as a
                        // header, are skipped because bBody is still false. The first element in
                        // the message namespace at the expected depth stops the scan, leaving the
                        // reader positioned on it.
                        if ((bBody == true) && (xtrReader.Depth == iLevel) && (xtrReader.NamespaceURI == GAbokCommon.MessageNamespace))
                        {
                            bFound = true;
                            break;
                        }
                        if ((xtrReader.Depth == 1) && (xtrReader.LocalName == "Body") && (xtrReader.NamespaceURI == GAbokCommon.SoapNamespace))
                        {
                            bBody = true;
                        }
                    }
                }

                if (bFound != true)
                {
                    throw new GException(23200097, 23200023, ThisAssembly);
                }
                // The element name must equal the response type name with a lowercase first
                // letter, for example GetVypisResponse becomes getVypisResponse. A response to any
                // other operation fails here.
                string sContractResponseName = MethodResponseType.Name.ToLowerFirstLetter();
                if (xtrReader.LocalName != sContractResponseName)
                {
                    throw new GException(23200098, 23200025, ThisAssembly, xtrReader.LocalName, sContractResponseName);
                }
                XmlSerializer nsDataSerializer = new XmlSerializer(MethodResponseType, GAbokCommon.MessageNamespace);
                // Deserialization begins at the element the reader is positioned on.
                messageData = nsDataSerializer.Deserialize(xtrReader);
                if (!MethodResponseType.IsInstanceOfType(messageData))
                {
                    throw new GException(23200099, 23200031, ThisAssembly, MethodName);
                }

                return messageData;
            }
            catch (Exception oException)
            {
                // Every error, including the specific ones thrown above, is wrapped once more
                // under a general parse-failure code.
                throw new GException(23200106, 23200024, ThisAssembly, oException);
            }
            finally
            {
                if (xtrReader != null) xtrReader.Close();
            }
        }

        /// <summary>
        /// Reads the HTTP error body carried by a WebException and tries to turn it into a fault
        /// exception. Returns null when there is no response or the body is empty, so callers fall
        /// back to the WebException itself.
        /// </summary>
        private GException DeserializeResponseFault(WebException exception)
        {
            GException oResponseFault = null;
            Stream responseStream = null;
            XmlDocument xmlFault = null;

            try
            {
                if (exception.Response != null)
                {
                    if ((responseStream = exception.Response.GetResponseStream()) != null)
                    {
                        // The whole body is read as text, so it can still be dumped when it is not
                        // valid XML.
                        string faultString; using (StreamReader oReader = new StreamReader(responseStream)) faultString = oReader.ReadToEnd();
                        if (faultString != null)
                        {
                            faultString = faultString.Trim();
                            if (faultString != string.Empty)
                            {
                                try
                                {
                                    xmlFault = new XmlDocument();
                                    xmlFault.LoadXml(faultString);
                                    // If parsing fails, the failure is swallowed and xmlFault is
                                    // cleared; the text then goes to a ".txt" dump instead of
                                    // ".xml". Well-formed XML that is not a recognized envelope is
                                    // still dumped as XML, while the returned fault stays null.
                                    oResponseFault = DeserializeFaultMessage(xmlFault.DocumentElement);
                                }
                                catch
                                {
                                    xmlFault = null;
                                }
                                if (DebugDir != string.Empty)
                                {
                                    if (xmlFault == null)
                                    {
                                        string sFileName = Path.Combine(DebugDir, TraceFileNamePrefix + "Fault.txt");
                                        using (StreamWriter oWriter = new StreamWriter(sFileName))
                                        {
                                            oWriter.WriteLine(faultString);
                                            oWriter.Flush();
                                        }
                                    }
                                    else
                                    {
                                        string sFileName = Path.Combine(DebugDir, TraceFileNamePrefix + "Fault.xml");
                                        using (XmlTextWriter xtwWriter = new XmlTextWriter(sFileName, Encoding.UTF8))
                                        {
                                            xtwWriter.Formatting = Formatting.Indented;
                                            xtwWriter.Indentation = 4;
                                            xmlFault.WriteTo(xtwWriter);
                                            xtwWriter.Flush();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                // Returned rather than thrown, because the caller is already handling an exception
                // and uses this value as the inner error.
                oResponseFault = new GException(23200100, 23200035, ThisAssembly, oException);
            }
            finally
            {
                if (responseStream != null) responseStream.Close();
            }

            return oResponseFault;
        }

        private GException DeserializeFaultMessage(XmlNode envelope)
        {
            GException faultMessage = null;
            try
            {
                // Returns null for any root that is not an Envelope in the checked namespace.
                if ((envelope != null) && (envelope.LocalName == "Envelope") && (envelope.NamespaceURI == GDatabankingCommon.SoapNamespace))
                {
                    XmlNamespaceManager xnmManager = new XmlNamespaceManager(new NameTable());
                    xnmManager.AddNamespace("soap", GAbokCommon.SoapNamespace);

                    // The detail path's children are unprefixed, so they match only elements in no
                    // namespace. The asterisk accepts any wrapper element between detail and
                    // message.
                    XmlElement xepFaultMessage = envelope.SelectSingleNode("./soap:Body/soap:Fault/detail/*/message", xnmManager) as XmlElement;

                    Exception oInnerException = null;
                    if (xepFaultMessage == null)
                    {
                        // Falls back to the standard faultstring when there is no detail message.
                        xepFaultMessage = envelope.SelectSingleNode("./soap:Body/soap:Fault/faultstring", xnmManager) as XmlElement;
                    }
                    else if ((xepFaultMessage.ParentNode != null) && (!string.IsNullOrWhiteSpace(xepFaultMessage.ParentNode.LocalName)) && (xepFaultMessage.ParentNode.NamespaceURI == GAbokCommon.MessageNamespace))
                    {
                        // When the detail message's wrapper is in the message namespace, the
                        // wrapper's local name becomes the inner exception text, identifying the
                        // fault kind.
                        oInnerException = new Exception(xepFaultMessage.ParentNode.LocalName);
                    }


                    // Uses the trimmed message text, or a resource text when neither detail nor
                    // faultstring was found.
                    faultMessage = new GException(23200109, 23200000, ThisAssembly, oInnerException, (xepFaultMessage == null) ? GResources.GetResourceText(ThisAssembly, 23230002, true) : xepFaultMessage.InnerText.Trim());
                }
            }
            catch (Exception oException)
            {
                faultMessage = new GException(23200101, 23200035, ThisAssembly, oException);
            }

            return faultMessage;
        }

        #endregion

        #region Initialization/Disposing
        /// <summary>
        /// Validates the call settings and stores them in the fields that every later step reads.
        /// An Unknown method, a blank URL or a debug directory that does not exist throws. Other
        /// blank values are stored as empty strings.
        /// </summary>
        private void Initialize(AbokMethod method, string url, string certHash, string aibUrl, string aibDomain, string aibUser, string aibPassword, string debugDir, GCertificate certificate = null, GHTTPProxy httpProxy = null)
        {
            // Method
            if (method == AbokMethod.Unknown)
            {
                throw new GArgumentException(23200082, 23200028, ThisAssembly);
            }

            m_eMethod = method;

            // Url
            if ((url == null) || ((url = url.Trim()) == string.Empty))
            {
                throw new GArgumentException(23200083, 23200029, ThisAssembly);
            }

            m_sUrl = url;


            // AIB Url
            m_bUseAib = false;
            // Relay mode turns on only for a non-blank relay URL. Otherwise the domain, user and
            // password fields keep earlier values, but they are not read while relay mode is off.
            if (aibUrl != null)
            {
                if ((aibUrl = aibUrl.Trim()) != string.Empty)
                {
                    m_sAibUrl = aibUrl;
                    // A base address without a trailing slash first gets "/" and then the suffix.
                    // An address already ending in the suffix is kept as given.
                    if (!m_sAibUrl.ToLower().EndsWith(m_casAibUrlSuffix))
                    {
                        if (!m_sAibUrl.EndsWith("/")) m_sAibUrl += "/";
                        m_sAibUrl += m_casAibUrlSuffix;
                    }
                    m_bUseAib = true;

                    if ((aibDomain == null) || ((aibDomain = aibDomain.Trim()) == string.Empty))
                    {
                        m_sAibDomain = string.Empty;
                    }
                    else
                    {
                        m_sAibDomain = aibDomain;
                    }

                    if ((aibUser == null) || ((aibUser = aibUser.Trim()) == string.Empty))
                    {
                        m_sAibUser = string.Empty;
                    }
                    else
                    {
                        m_sAibUser = aibUser;
                    }

                    if ((aibPassword == null) || ((aibPassword = aibPassword.Trim()) == string.Empty))
                    {
                        m_sAibPassword = string.Empty;
                    }
                    else
                    {
                        m_sAibPassword = aibPassword;
                    }
                }
            }

            // Cert Hash
            if ((certHash == null) || ((certHash = certHash.Trim()) == string.Empty))
            {
                m_sCertHash = string.Empty;
            }
            else
            {
                m_sCertHash = certHash;
            }


            // Debug Dir
            if ((debugDir == null) || ((debugDir = debugDir.Trim()) == string.Empty))
            {
                m_sDebugDir = string.Empty;
            }
            else
            {
                // Resolved to a full path before the existence check, so relative paths depend on
                // the current directory.
                m_sDebugDir = Path.GetFullPath(debugDir);
                if (!Directory.Exists(DebugDir))
                {
                    throw new GArgumentException(23200084, 23200030, ThisAssembly, DebugDir);
                }
            }

            // Reset so the next trace file access builds a new timestamped prefix for this call.
            m_sTraceFileNamePrefix = string.Empty;

            // Certificate and proxy are replaced only when supplied. Values from an earlier call
            // on the same instance, including a cached store certificate, otherwise stay in use.
            if (certificate != null)
            {
                m_oCertificate = certificate;
            }

            if (httpProxy != null)
            {
                m_oHttpProxy = httpProxy;
            }
        }

        #endregion

        #region Communication
        private Stream InvokeAbokService(Stream requestStream)
        {
            try
            {
                // The request is read fully into memory, then its stream is closed. The finally
                // block closes it too if reading fails.
                byte[] requestData = GIOSupport.StreamToBytes(requestStream);
                requestStream.Close();
                return GIOSupport.BytesToStream(InvokeAbokService(requestData));
            }
            finally
            {
                if (requestStream != null) requestStream.Close();
            }
        }

        private byte[] InvokeAbokService(byte[] requestData)
        {
            GException error = null;
            try
            {
                NLog.Trace("ABOK - invoke service start");

                // When the database parameter buc_wscnb_prot is set, it overrides the process-wide
                // ServicePointManager protocol, with Tls passed as the default argument. This
                // setting affects every later connection in the process, not just this request.
                if (ServerContext.GetConfiguration().GetDatabaseParameter("buc_wscnb_prot") != string.Empty)
                {
                    ServicePointManager.SecurityProtocol = (SecurityProtocolType)ServerContext.GetConfiguration().GetDatabaseParameter("buc_wscnb_prot", (int)SecurityProtocolType.Tls);
                    NLog.Trace($"ABOK - security protocol buc_wscnb_prot:{(int)ServicePointManager.SecurityProtocol}");
                }
                else
                {
                    NLog.Trace($"ABOK - security protocol:{(int)ServicePointManager.SecurityProtocol}");
                }

                // The relay URL and relay SOAPAction replace the direct URL and method name when
                // relay mode is on.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(UseAib ? AibUrl : Url);
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml; charset=utf-8";
                webRequest.Headers.Add("SOAPAction", UseAib ? m_casAibSoapAction : MethodName);
                // Setting the content length up front lets the body be written in one piece below.
                webRequest.ContentLength = requestData.Length;
                if (HttpProxy != null) webRequest.Proxy = HttpProxy;

                // The two authentication modes never combine. Relay calls send network
                // credentials, with a domain only when one is set and none when the user is blank.
                // Direct calls send the client certificate.
                if (UseAib == true)
                {
                    if (AibUser != string.Empty)
                    {
                        if (AibDomain == string.Empty)
                        {
                            webRequest.Credentials = new NetworkCredential(AibUser, AibPassword);
                        }
                        else
                        {
                            webRequest.Credentials = new NetworkCredential(AibUser, AibPassword, AibDomain);
                        }
                    }
                }
                else if (Certificate != null)
                {
                    webRequest.ClientCertificates.Add(Certificate.X509Cert);
                }

                NLog.Trace("ABOK - get request stream");

                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    NLog.Trace("ABOK - write request stream");
                    requestStream.Write(requestData, 0, requestData.Length);
                }

                NLog.Trace("ABOK - get response");

                // The whole response is copied into memory before the using blocks close the
                // network stream.
                using (Stream responseStream = webRequest.GetResponse().GetResponseStream())
                {
                    using (MemoryStream msWriter = new MemoryStream())
                    {
                        GIOSupport.CopyStream(responseStream, msWriter);
                        NLog.Trace("ABOK - invoke service end");
                        return GIOSupport.StreamToBytes(msWriter);
                    }
                }
            }
            catch (WebException oException)
            {
                error = DeserializeResponseFault(oException);
                throw error = new GException(23200102, 23200027, ThisAssembly, (error != null) ? (Exception)error : oException, MethodName, Url);
            }
            catch (Exception oException)
            {
                throw error = new GException(23200103, 23200027, ThisAssembly, oException, MethodName, Url);
            }
            finally
            {
                // The throw expressions assign error before throwing, so finally logs each failure
                // exactly once with its full message.
                if (error != null) NLog.Error($"ABOK - invoke service failed{Environment.NewLine}{error.LongMessage}");
            }
        }

        private GCertificate GetCertificate()
        {
            GCertificate oCertificate = null;

            try
            {
                // Searches all certificate stores by thumbprint. A lookup error and a missing
                // certificate are reported under different codes.
                oCertificate = new GCertStore().GetCertByTPrintFromAllStores(CertHash);
            }
            catch (Exception oException)
            {
                throw new GException(23200104, ThisAssembly, oException);
            }
            if (oCertificate == null)
            {
                throw new GException(23200105, ThisAssembly);
            }

            return oCertificate;
        }

        #region Invoke Service via AIB
        /// <summary>
        /// Metoda pro zajištění připojení k web službě ABOK prostřednictvím AIB
        /// <para xml:lang="en">Method for ensuring connection with ABOK web service via AIB</para>
        /// </summary>
        /// <returns>
        /// Odpověď web služby
        /// <para xml:lang="en">Web service response</para>
        /// </returns>
        /// <param name="url">
        /// Url web služby
        /// <para xml:lang="en">Web service url</para>
        /// </param>
        /// <param name="certHash">
        /// Haš certifikátu pro SSL off-load
        /// <para xml:lang="en">SSL off-load certificate hash</para>
        /// </param>
        /// <param name="certificate">
        /// Certifikát pro zajištění klientské autentizace
        /// <para xml:lang="en">Certificate for ensuring of client authentication</para>
        /// </param>
        /// <param name="xml">
        /// Data volání web služby
        /// <para xml:lang="en">Data of web service invoke</para>
        /// </param>
        /// <param name="protocol">
        /// Protokol zajišťující šifrovanou komunikaci
        /// <para xml:lang="en">Protocol for ensuring of encrypted communication</para>
        /// </param>
        /// <param name="httpProxy">
        /// Http proxy
        /// <para xml:lang="en">Http proxy</para>
        /// </param> 
        public XmlElement InvokeAbokWebServiceAIB(string url, string certHash, GCertificate certificate, XmlElement xml, SecurityProtocolType protocol, GHTTPProxy httpProxy = null)
        {
            GException error = null;
            try
            {
                AbokMethod method = AbokMethod.Unknown;
                // The operation is taken from the root element's local name, but only when the
                // element is in the message namespace. Any other input stays Unknown, so
                // Initialize throws and the caller receives a SOAP fault.
                if ((xml != null) && (xml.NamespaceURI == GAbokCommon.MessageNamespace)) method = GCommon.ParseEnum<AbokMethod>(xml.LocalName, true, AbokMethod.Unknown);

                NLog.Trace($"ABOK - invoke AIB start method:{method}");

                // Applies the caller's protocol to the whole process before connecting.
                ServicePointManager.SecurityProtocol = protocol;
                NLog.Trace($"ABOK - invoke AIB security protocol:{(int)ServicePointManager.SecurityProtocol}");

                // Empty relay and debug settings force a direct call without dumps. The supplied
                // certificate, if any, is used instead of a store lookup by hash.
                Initialize(method, url, certHash, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, certificate, httpProxy);

                using (Stream requestStream = SerializeRequestData(xml))
                {
                    NLog.Trace("ABOK - invoke AIB get response");
                    using (Stream responseStream = InvokeAbokService(requestStream))
                    {
                        // The result is the raw first element of the response body, not a typed
                        // object, so the relay caller parses it itself.
                        XmlElement response = ObtainResponseData(responseStream);
                        NLog.Trace("ABOK - invoke AIB end");

                        return response;
                    }
                }
            }
            catch (WebException oException)
            {
                error = DeserializeResponseFault(oException);
                // Errors are turned into a SoapException with the server fault code, so a SOAP
                // client of the relay receives a proper fault.
                throw GetSoapException(error = new GException(23200107, ThisAssembly, (error != null) ? (Exception)error : oException, MethodName));
            }
            catch (Exception oException)
            {
                throw GetSoapException(error = new GException(23200108, 23200107, ThisAssembly, oException, MethodName));
            }
            finally
            {
                if (error != null) NLog.Error($"ABOK - invoke AIB failed{Environment.NewLine}{error.LongMessage}");
            }
        }

        private SoapException GetSoapException(GException exception)
        {
            IGCoreServerLogic oCoreLogic = new GCoreServerLogic();
            // The fault text is the detailed text of the exception, as built by the core server
            // logic.
            return new SoapException(oCoreLogic.GetExceptionDetailedText(exception), SoapException.ServerFaultCode);
        }

        private XmlElement ObtainResponseData(Stream responseStream)
        {
            XmlElement bodyData = null;
            try
            {
                XmlDocument xmlResponse = new XmlDocument();
                // Loads the entire response into a document. The absolute path below requires
                // Envelope to be the root element.
                xmlResponse.Load(responseStream);

                XmlNamespaceManager xnmManager = new XmlNamespaceManager(new NameTable());
                xnmManager.AddNamespace("soap", GAbokCommon.SoapNamespace);

                bodyData = xmlResponse.SelectSingleNode("/soap:Envelope/soap:Body/*", xnmManager) as XmlElement;
            }
            catch (Exception oException)
            {
                throw new GException(23200110, ThisAssembly, oException);
            }
            // An envelope with an empty body fails here, under its own code separate from the
            // parse errors above.
            if (bodyData == null)
            {
                throw new GException(23200111, ThisAssembly);
            }
            return bodyData;
        }
        #endregion
        #endregion
        #endregion Methods
    }
}
