<%@ WebService Language="C#" Class="TCRMServicesWebService" %>
// Stand-in for the official exchange-rate (TRM) SOAP service that BRIVINEX.TCRMServicesWebService.TcrmServicesInterfaceClient
// calls (Web.config system.serviceModel client endpoint). queryTCRM answers the rate in force on the asked date: the
// latest entry of trm.txt (lines "yyyy-MM-dd value", next to this file) dated on or before it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

[WebService(Namespace = TCRMServicesWebService.Ns)]
[SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
public class TCRMServicesWebService : WebService
{
    public const string Ns = "http://action.trm.services.generic.action.superfinanciera.nexura.sc.com.co/";

    [WebMethod]
    [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, ParameterStyle = SoapParameterStyle.Wrapped)]
    [return: XmlElement("return")]
    public tcrmResponse queryTCRM(string tcrmQueryAssociatedDate)
    {
        DateTime fecha = DateTime.ParseExact(tcrmQueryAssociatedDate.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var tasas = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(HttpContext.Current.Request.PhysicalPath), "trm.txt"))
            .Select(l => l.Trim().Split(' ')).Where(p => p.Length == 2)
            .Select(p => new { desde = DateTime.ParseExact(p[0], "yyyy-MM-dd", CultureInfo.InvariantCulture), valor = float.Parse(p[1], CultureInfo.InvariantCulture) })
            .Where(t => t.desde <= fecha).OrderBy(t => t.desde).ToList();
        if (tasas.Count == 0)
            return new tcrmResponse { success = false, message = "No hay TRM vigente para " + tcrmQueryAssociatedDate };
        var tasa = tasas.Last();
        return new tcrmResponse { id = tasas.Count, unit = "COP", validityFrom = tasa.desde, validityTo = fecha, value = tasa.valor, success = true };
    }
}

[XmlType(Namespace = TCRMServicesWebService.Ns)]
public class tcrmResponse
{
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)] public long id { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)] public string unit { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 2)] public DateTime validityFrom { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 3)] public DateTime validityTo { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 4)] public float value { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 5)] public bool success { get; set; }
    [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 6)] public string message { get; set; }
}
