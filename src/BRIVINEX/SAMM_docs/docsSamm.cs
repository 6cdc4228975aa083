namespace BRIVINEX.SAMM_docs
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// SOAP binding to the documents web service servicios/cli/docsSamm.asmx of the SAMM web site (same shape as
    /// FENVOVEL_docs.docsFenvovel); the caller sets Url from the setting sitioSammWeb.
    /// </summary>
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "docsSammSoap", Namespace = "http://lanrilio.com/intgr")]
    public class docsSamm : SoapHttpClientProtocol
    {
        public docsSamm()
        {
            this.Url = "http://127.0.0.1/servicios/cli/docsSamm.asmx";
        }

        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_documento", RequestNamespace = "http://lanrilio.com/intgr", ResponseNamespace = "http://lanrilio.com/intgr", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string f_str_documento(System.Xml.XmlElement p_xml_dsDocSam)
        {
            object[] results = this.Invoke("f_str_documento", new object[] { p_xml_dsDocSam });
            return ((string)(results[0]));
        }
    }
}
