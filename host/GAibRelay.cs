/*
 * Relays one SOAP call. The request path and body element are checked first. Then url, certHash
 * and the first element inside xml are read from the request and passed to
 * GAbok.InvokeAbokWebServiceAIB, along with the process's current ServicePointManager protocol
 * setting. The returned element is written inside the response and result wrappers. A
 * SoapException thrown here reaches the base listener, which turns it into a fault coded by
 * FaultCode.
 */
using System;
using System.Net;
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
  public class GAibRelay : GSoapListener
  {
    public GAibRelay(string prefix) : base(prefix) { }

    protected override void Answer(Uri url, XmlElement request, XmlWriter writer)
    {
      // The match is on the ending of the path, ignoring case, so any listener prefix works as
      // long as the request ends in /cnb/cnb.asmx.
      if (!url.AbsolutePath.EndsWith("/cnb/cnb.asmx", StringComparison.OrdinalIgnoreCase))
        throw new SoapException("Only cnb/cnb.asmx is served here.", SoapException.ClientFaultCode);
      // The base class passes null when the Body holds no element, so that case is answered with
      // the same client fault as a wrongly named element.
      if (request == null || request.LocalName != "invokeAbokWebService" || request.NamespaceURI != GAbokCommon.AibNamespace)
        throw new SoapException("The request holds no invokeAbokWebService.", SoapException.ClientFaultCode);
      // The XPath prefix aib must be bound in a manager built on the request's name table. A
      // missing url or certHash child gives null through ?. rather than an error, and a missing
      // element inside xml gives a null element.
      XmlNamespaceManager xnmManager = new XmlNamespaceManager(request.OwnerDocument.NameTable);
      xnmManager.AddNamespace("aib", GAbokCommon.AibNamespace);
      XmlElement xeAnswer = new GAbok().InvokeAbokWebServiceAIB(
        request.SelectSingleNode("aib:url", xnmManager)?.InnerText,
        request.SelectSingleNode("aib:certHash", xnmManager)?.InnerText,
        null,
        request.SelectSingleNode("aib:xml/*", xnmManager) as XmlElement,
        ServicePointManager.SecurityProtocol);
      writer.WriteStartElement("invokeAbokWebServiceResponse", GAbokCommon.AibNamespace);
      writer.WriteStartElement("invokeAbokWebServiceResult", GAbokCommon.AibNamespace);
      xeAnswer.WriteTo(writer);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    /// <summary>
    /// SoapException.ClientFaultCode has the name Client, so both checks above yield soap:Client.
    /// Any other exception, such as one from GAbok, yields soap:Server.
    /// </summary>
    protected override string FaultCode(Exception exception) => "soap:" + ((exception as SoapException)?.Code.Name ?? "Server");
  }
}
