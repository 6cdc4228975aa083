namespace BRIVINEX.FENVOVEL_docs
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.Compilation;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Xml;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Represents a SOAP binding to the web service at 'http://localhost:56973/website/servicios/cli/docsFenvovel.asmx'.
    /// </summary>
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name="docsFenvovelSoap", Namespace="http://lanrilio.com/intgr")]
    public class docsFenvovel : SoapHttpClientProtocol
    {
        
        private System.Threading.SendOrPostCallback f_str_documentosOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_documentoOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_cambiarEstadoDocumentoOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_cambiarEstadoDocumentosOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_comentarioDocumentoOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_comentarioDocumentosOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public docsFenvovel()
        {
            this.Url = global::BRIVINEX.Properties.Settings.Default.BRIVINEX_FENVOVEL_docs_docsFenvovel;
            if ((this.IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false)))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event f_str_documentosCompletedEventHandler f_str_documentosCompleted;
        
        public event f_str_documentoCompletedEventHandler f_str_documentoCompleted;
        
        public event f_str_cambiarEstadoDocumentoCompletedEventHandler f_str_cambiarEstadoDocumentoCompleted;
        
        public event f_str_cambiarEstadoDocumentosCompletedEventHandler f_str_cambiarEstadoDocumentosCompleted;
        
        public event f_str_comentarioDocumentoCompletedEventHandler f_str_comentarioDocumentoCompleted;
        
        public event f_str_comentarioDocumentosCompletedEventHandler f_str_comentarioDocumentosCompleted;
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_documentos", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_documentos(string p_str_dsDocSam) {
            object[] results = this.Invoke("f_str_documentos", new object[] {
                        p_str_dsDocSam});
            return ((string)(results[0]));
        }

        public void f_str_documentosAsync(string p_str_dsDocSam) {
            this.f_str_documentosAsync(p_str_dsDocSam, null);
        }
        
        public void f_str_documentosAsync(string p_str_dsDocSam, object userState) {
            if ((this.f_str_documentosOperationCompleted == null)) {
                this.f_str_documentosOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_documentosOperationCompleted);
            }
            this.InvokeAsync("f_str_documentos", new object[] {
                        p_str_dsDocSam}, this.f_str_documentosOperationCompleted, userState);
        }
        
        private void Onf_str_documentosOperationCompleted(object arg) {
            if ((this.f_str_documentosCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_documentosCompleted(this, new f_str_documentosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_documento", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_documento(System.Xml.XmlElement p_xml_dsDocSam) {
            object[] results = this.Invoke("f_str_documento", new object[] {
                        p_xml_dsDocSam});
            return ((string)(results[0]));
        }

        public void f_str_documentoAsync(System.Xml.XmlElement p_xml_dsDocSam) {
            this.f_str_documentoAsync(p_xml_dsDocSam, null);
        }
        
        public void f_str_documentoAsync(System.Xml.XmlElement p_xml_dsDocSam, object userState) {
            if ((this.f_str_documentoOperationCompleted == null)) {
                this.f_str_documentoOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_documentoOperationCompleted);
            }
            this.InvokeAsync("f_str_documento", new object[] {
                        p_xml_dsDocSam}, this.f_str_documentoOperationCompleted, userState);
        }
        
        private void Onf_str_documentoOperationCompleted(object arg) {
            if ((this.f_str_documentoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_documentoCompleted(this, new f_str_documentoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_cambiarEstadoDocumento", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_cambiarEstadoDocumento(System.Xml.XmlElement p_xml_dsDocSam) {
            object[] results = this.Invoke("f_str_cambiarEstadoDocumento", new object[] {
                        p_xml_dsDocSam});
            return ((string)(results[0]));
        }
        
        public void f_str_cambiarEstadoDocumentoAsync(System.Xml.XmlElement p_xml_dsDocSam) {
            this.f_str_cambiarEstadoDocumentoAsync(p_xml_dsDocSam, null);
        }
        
        public void f_str_cambiarEstadoDocumentoAsync(System.Xml.XmlElement p_xml_dsDocSam, object userState) {
            if ((this.f_str_cambiarEstadoDocumentoOperationCompleted == null)) {
                this.f_str_cambiarEstadoDocumentoOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_cambiarEstadoDocumentoOperationCompleted);
            }
            this.InvokeAsync("f_str_cambiarEstadoDocumento", new object[] {
                        p_xml_dsDocSam}, this.f_str_cambiarEstadoDocumentoOperationCompleted, userState);
        }
        
        private void Onf_str_cambiarEstadoDocumentoOperationCompleted(object arg) {
            if ((this.f_str_cambiarEstadoDocumentoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_cambiarEstadoDocumentoCompleted(this, new f_str_cambiarEstadoDocumentoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_cambiarEstadoDocumentos", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_cambiarEstadoDocumentos(string p_str_dsDocSam) {
            object[] results = this.Invoke("f_str_cambiarEstadoDocumentos", new object[] {
                        p_str_dsDocSam});
            return ((string)(results[0]));
        }
        
        public void f_str_cambiarEstadoDocumentosAsync(string p_str_dsDocSam) {
            this.f_str_cambiarEstadoDocumentosAsync(p_str_dsDocSam, null);
        }
        
        public void f_str_cambiarEstadoDocumentosAsync(string p_str_dsDocSam, object userState) {
            if ((this.f_str_cambiarEstadoDocumentosOperationCompleted == null)) {
                this.f_str_cambiarEstadoDocumentosOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_cambiarEstadoDocumentosOperationCompleted);
            }
            this.InvokeAsync("f_str_cambiarEstadoDocumentos", new object[] {
                        p_str_dsDocSam}, this.f_str_cambiarEstadoDocumentosOperationCompleted, userState);
        }
        
        private void Onf_str_cambiarEstadoDocumentosOperationCompleted(object arg) {
            if ((this.f_str_cambiarEstadoDocumentosCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_cambiarEstadoDocumentosCompleted(this, new f_str_cambiarEstadoDocumentosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_comentarioDocumento", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_comentarioDocumento(System.Xml.XmlElement p_xml_dsDocSam) {
            object[] results = this.Invoke("f_str_comentarioDocumento", new object[] {
                        p_xml_dsDocSam});
            return ((string)(results[0]));
        }
        
        public void f_str_comentarioDocumentoAsync(System.Xml.XmlElement p_xml_dsDocSam) {
            this.f_str_comentarioDocumentoAsync(p_xml_dsDocSam, null);
        }
        
        public void f_str_comentarioDocumentoAsync(System.Xml.XmlElement p_xml_dsDocSam, object userState) {
            if ((this.f_str_comentarioDocumentoOperationCompleted == null)) {
                this.f_str_comentarioDocumentoOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_comentarioDocumentoOperationCompleted);
            }
            this.InvokeAsync("f_str_comentarioDocumento", new object[] {
                        p_xml_dsDocSam}, this.f_str_comentarioDocumentoOperationCompleted, userState);
        }
        
        private void Onf_str_comentarioDocumentoOperationCompleted(object arg) {
            if ((this.f_str_comentarioDocumentoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_comentarioDocumentoCompleted(this, new f_str_comentarioDocumentoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [SoapDocumentMethod("http://lanrilio.com/intgr/f_str_comentarioDocumentos", RequestNamespace="http://lanrilio.com/intgr", ResponseNamespace="http://lanrilio.com/intgr", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string f_str_comentarioDocumentos(string p_str_xml) {
            object[] results = this.Invoke("f_str_comentarioDocumentos", new object[] {
                        p_str_xml});
            return ((string)(results[0]));
        }
        
        public void f_str_comentarioDocumentosAsync(string p_str_xml) {
            this.f_str_comentarioDocumentosAsync(p_str_xml, null);
        }
        
        public void f_str_comentarioDocumentosAsync(string p_str_xml, object userState) {
            if ((this.f_str_comentarioDocumentosOperationCompleted == null)) {
                this.f_str_comentarioDocumentosOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_comentarioDocumentosOperationCompleted);
            }
            this.InvokeAsync("f_str_comentarioDocumentos", new object[] {
                        p_str_xml}, this.f_str_comentarioDocumentosOperationCompleted, userState);
        }
        
        private void Onf_str_comentarioDocumentosOperationCompleted(object arg) {
            if ((this.f_str_comentarioDocumentosCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_comentarioDocumentosCompleted(this, new f_str_comentarioDocumentosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_documentosCompletedEventHandler(object sender, f_str_documentosCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_documentosCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_documentosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_documentoCompletedEventHandler(object sender, f_str_documentoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_documentoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_documentoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_cambiarEstadoDocumentoCompletedEventHandler(object sender, f_str_cambiarEstadoDocumentoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_cambiarEstadoDocumentoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_cambiarEstadoDocumentoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_cambiarEstadoDocumentosCompletedEventHandler(object sender, f_str_cambiarEstadoDocumentosCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_cambiarEstadoDocumentosCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_cambiarEstadoDocumentosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_comentarioDocumentoCompletedEventHandler(object sender, f_str_comentarioDocumentoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_comentarioDocumentoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_comentarioDocumentoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_comentarioDocumentosCompletedEventHandler(object sender, f_str_comentarioDocumentosCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_comentarioDocumentosCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_comentarioDocumentosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
