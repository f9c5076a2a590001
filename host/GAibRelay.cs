using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Telvovio.Int.Interface;
using Telvovio.Int.Server;

namespace Telvovio.Int.Host
{
  /// <summary>
  /// Relé AIB, část aplikačního serveru: na &lt;prefix&gt;cnb/cnb.asmx přijme invokeAbokWebService
  /// (url, certHash, xml), zavolá GAbok.InvokeAbokWebServiceAIB a vrátí jeho element jako
  /// Envelope/Body/invokeAbokWebServiceResponse/invokeAbokWebServiceResult/element; SoapException
  /// vrátí jako SOAP fault.
  /// </summary>
  public class GAibRelay : IDisposable
  {
    private readonly HttpListener m_oListener = new HttpListener();

    public GAibRelay(string prefix)
    {
      m_oListener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
    }

    public void Start()
    {
      m_oListener.Start();
      m_oListener.BeginGetContext(OnRequest, null);
    }

    public void Dispose() => m_oListener.Close();

    private void OnRequest(IAsyncResult result)
    {
      HttpListenerContext oContext;
      try
      {
        oContext = m_oListener.EndGetContext(result);
        m_oListener.BeginGetContext(OnRequest, null);
      }
      catch (Exception)
      {
        return; // stopped
      }
      byte[] abResponse;
      try
      {
        if (!oContext.Request.Url.AbsolutePath.EndsWith("/cnb/cnb.asmx", StringComparison.OrdinalIgnoreCase))
        {
          oContext.Response.StatusCode = 404;
          oContext.Response.Close();
          return;
        }
        XmlDocument xmlRequest = new XmlDocument();
        xmlRequest.Load(oContext.Request.InputStream);
        XmlNamespaceManager xnmManager = new XmlNamespaceManager(xmlRequest.NameTable);
        xnmManager.AddNamespace("soap", GAbokCommon.SoapNamespace);
        xnmManager.AddNamespace("aib", GAbokCommon.AibNamespace);
        XmlNode xnInvoke = xmlRequest.SelectSingleNode("/soap:Envelope/soap:Body/aib:invokeAbokWebService", xnmManager);
        if (xnInvoke == null) throw new SoapException("The request holds no invokeAbokWebService.", SoapException.ClientFaultCode);
        XmlElement xeAnswer = new GAbok().InvokeAbokWebServiceAIB(
          xnInvoke.SelectSingleNode("aib:url", xnmManager)?.InnerText,
          xnInvoke.SelectSingleNode("aib:certHash", xnmManager)?.InnerText,
          null,
          xnInvoke.SelectSingleNode("aib:xml/*", xnmManager) as XmlElement,
          ServicePointManager.SecurityProtocol);
        abResponse = Write(w =>
        {
          w.WriteStartElement("invokeAbokWebServiceResponse", GAbokCommon.AibNamespace);
          w.WriteStartElement("invokeAbokWebServiceResult", GAbokCommon.AibNamespace);
          xeAnswer.WriteTo(w);
          w.WriteEndElement();
          w.WriteEndElement();
        });
        oContext.Response.StatusCode = 200;
      }
      catch (Exception ex)
      {
        SoapException oFault = ex as SoapException ?? new SoapException(ex.Message, SoapException.ServerFaultCode);
        abResponse = Write(w =>
        {
          w.WriteStartElement("soap", "Fault", GAbokCommon.SoapNamespace);
          w.WriteElementString("faultcode", "soap:" + oFault.Code.Name);
          w.WriteElementString("faultstring", oFault.Message);
          w.WriteEndElement();
        });
        oContext.Response.StatusCode = 500;
      }
      oContext.Response.ContentType = "text/xml; charset=utf-8";
      oContext.Response.OutputStream.Write(abResponse, 0, abResponse.Length);
      oContext.Response.Close();
    }

    private static byte[] Write(Action<XmlWriter> body)
    {
      using (MemoryStream msData = new MemoryStream())
      {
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
