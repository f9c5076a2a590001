/*
 * Runs a SOAP 1.1 endpoint on HttpListener for a subclass. Start accepts the first request, and
 * each callback re-arms the next accept before handling its own, so requests can overlap and
 * Answer may run on several threads at once. The Body's first element goes to Answer, whose output
 * is built into a byte array inside the envelope and sent with status 200. Any exception instead
 * becomes a fault envelope, built through the FaultCode and WriteFaultDetail hooks and sent with
 * status 500.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Telvovio.Int.Interface;

namespace Telvovio.Int.Host
{
  /// <summary>
  /// SOAP 1.1 přes HTTP na loopbacku: načte Envelope/Body/* požadavku, odpověď zapíše do obálky;
  /// výjimka se vrátí jako SOAP fault s HTTP 500.
  /// </summary>
  public abstract class GSoapListener : IDisposable
  {
    private readonly HttpListener m_oListener = new HttpListener();

    protected GSoapListener(string prefix)
    {
      m_oListener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
    }

    public void Start()
    {
      m_oListener.Start();
      // Each accepted request re-arms the next accept in OnRequest, so this single call starts the
      // whole chain.
      m_oListener.BeginGetContext(OnRequest, null);
    }

    /// <summary>
    /// Closing the listener makes the pending EndGetContext throw, which ends the accept chain at
    /// the catch in OnRequest.
    /// </summary>
    public void Dispose() => m_oListener.Close();

    /// <summary>Zapíše obsah Body odpovědi na element Body požadavku (null, když chybí).</summary>
    protected abstract void Answer(Uri url, XmlElement request, XmlWriter writer);

    protected virtual string FaultCode(Exception exception) => "soap:Server";

    protected virtual void WriteFaultDetail(XmlWriter writer, string reason) { }

    private void OnRequest(IAsyncResult result)
    {
      HttpListenerContext oContext;
      try
      {
        oContext = m_oListener.EndGetContext(result);
        // The next accept is armed before this request is processed, so a slow Answer does not
        // block other clients.
        m_oListener.BeginGetContext(OnRequest, null);
      }
      catch (Exception)
      {
        return; // stopped
      }
      byte[] abResponse;
      try
      {
        XmlDocument xmlRequest = new XmlDocument();
        // An empty or malformed body throws XmlException here, and the catch below answers it with
        // a reason that says the request is not readable.
        xmlRequest.Load(oContext.Request.InputStream);
        XmlNamespaceManager xnmManager = new XmlNamespaceManager(xmlRequest.NameTable);
        xnmManager.AddNamespace("soap", GAbokCommon.SoapNamespace);
        // Answer writes into a buffer, so a failure midway discards the partial output and only
        // the fault envelope is sent.
        abResponse = Envelope(w => Answer(oContext.Request.Url, xmlRequest.SelectSingleNode("/soap:Envelope/soap:Body/*", xnmManager) as XmlElement, w));
        oContext.Response.StatusCode = 200;
      }
      catch (Exception ex)
      {
        string sReason = ex is XmlException ? "The request is not readable: " + ex.Message : ex.Message;
        abResponse = Envelope(w =>
        {
          w.WriteStartElement("soap", "Fault", GAbokCommon.SoapNamespace);
          // The faultcode and faultstring elements are written without a namespace, and a subclass
          // can place detail after them through WriteFaultDetail.
          w.WriteElementString("faultcode", FaultCode(ex));
          w.WriteElementString("faultstring", sReason);
          WriteFaultDetail(w, sReason);
          w.WriteEndElement();
        });
        oContext.Response.StatusCode = 500;
      }
      oContext.Response.ContentType = "text/xml; charset=utf-8";
      oContext.Response.OutputStream.Write(abResponse, 0, abResponse.Length);
      oContext.Response.Close();
    }

    private static byte[] Envelope(Action<XmlWriter> body)
    {
      using (MemoryStream msData = new MemoryStream())
      {
        // The writer must be disposed before ToArray so that its buffered output is flushed into
        // the stream. UTF8Encoding(false) leaves out the byte order mark, matching the charset
        // declared in the content type.
        using (XmlWriter w = XmlWriter.Create(msData, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
        {
          w.WriteStartElement("soap", "Envelope", GAbokCommon.SoapNamespace);
          w.WriteStartElement("soap", "Body", GAbokCommon.SoapNamespace);
          body(w);
          w.WriteEndElement();
          w.WriteEndElement();
        }
        return msData.ToArray();
      }
    }
  }
}
