namespace BRIVINEX.SAMM_info {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="info_sammWebSoap", Namespace="http://tempuri.org/")]
    public partial class info_sammWeb : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback f_str_pathReporteOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_pathReporteDocumentoOperationCompleted;
        
        private System.Threading.SendOrPostCallback f_str_pathReporteGeneralOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public info_sammWeb() {
            this.Url = global::BRIVINEX.Properties.Settings.Default.BRIVINEX_SAMM_info_info_sammWeb;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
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
                            && (this.IsLocalFileSystemWebService(value) == false))) {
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
        
        public event f_str_pathReporteCompletedEventHandler f_str_pathReporteCompleted;
        
        public event f_str_pathReporteDocumentoCompletedEventHandler f_str_pathReporteDocumentoCompleted;
        
        public event f_str_pathReporteGeneralCompletedEventHandler f_str_pathReporteGeneralCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/f_str_pathReporte", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string f_str_pathReporte(int p_int_id, int p_int_idReporte, string p_str_eid) {
            object[] results = this.Invoke("f_str_pathReporte", new object[] {
                        p_int_id,
                        p_int_idReporte,
                        p_str_eid});
            return ((string)(results[0]));
        }
        
        public void f_str_pathReporteAsync(int p_int_id, int p_int_idReporte, string p_str_eid) {
            this.f_str_pathReporteAsync(p_int_id, p_int_idReporte, p_str_eid, null);
        }
        
        public void f_str_pathReporteAsync(int p_int_id, int p_int_idReporte, string p_str_eid, object userState) {
            if ((this.f_str_pathReporteOperationCompleted == null)) {
                this.f_str_pathReporteOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_pathReporteOperationCompleted);
            }
            this.InvokeAsync("f_str_pathReporte", new object[] {
                        p_int_id,
                        p_int_idReporte,
                        p_str_eid}, this.f_str_pathReporteOperationCompleted, userState);
        }
        
        private void Onf_str_pathReporteOperationCompleted(object arg) {
            if ((this.f_str_pathReporteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_pathReporteCompleted(this, new f_str_pathReporteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/f_str_pathReporteDocumento", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string f_str_pathReporteDocumento(int p_int_id, int p_int_idReporte, string p_str_eid) {
            object[] results = this.Invoke("f_str_pathReporteDocumento", new object[] {
                        p_int_id,
                        p_int_idReporte,
                        p_str_eid});
            return ((string)(results[0]));
        }
        
        public void f_str_pathReporteDocumentoAsync(int p_int_id, int p_int_idReporte, string p_str_eid) {
            this.f_str_pathReporteDocumentoAsync(p_int_id, p_int_idReporte, p_str_eid, null);
        }
        
        public void f_str_pathReporteDocumentoAsync(int p_int_id, int p_int_idReporte, string p_str_eid, object userState) {
            if ((this.f_str_pathReporteDocumentoOperationCompleted == null)) {
                this.f_str_pathReporteDocumentoOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_pathReporteDocumentoOperationCompleted);
            }
            this.InvokeAsync("f_str_pathReporteDocumento", new object[] {
                        p_int_id,
                        p_int_idReporte,
                        p_str_eid}, this.f_str_pathReporteDocumentoOperationCompleted, userState);
        }
        
        private void Onf_str_pathReporteDocumentoOperationCompleted(object arg) {
            if ((this.f_str_pathReporteDocumentoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_pathReporteDocumentoCompleted(this, new f_str_pathReporteDocumentoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/f_str_pathReporteGeneral", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string f_str_pathReporteGeneral(string p_str_request, int p_int_idUsuario, string p_str_eid) {
            object[] results = this.Invoke("f_str_pathReporteGeneral", new object[] {
                        p_str_request,
                        p_int_idUsuario,
                        p_str_eid});
            return ((string)(results[0]));
        }
        
        public void f_str_pathReporteGeneralAsync(string p_str_request, int p_int_idUsuario, string p_str_eid) {
            this.f_str_pathReporteGeneralAsync(p_str_request, p_int_idUsuario, p_str_eid, null);
        }
        
        public void f_str_pathReporteGeneralAsync(string p_str_request, int p_int_idUsuario, string p_str_eid, object userState) {
            if ((this.f_str_pathReporteGeneralOperationCompleted == null)) {
                this.f_str_pathReporteGeneralOperationCompleted = new System.Threading.SendOrPostCallback(this.Onf_str_pathReporteGeneralOperationCompleted);
            }
            this.InvokeAsync("f_str_pathReporteGeneral", new object[] {
                        p_str_request,
                        p_int_idUsuario,
                        p_str_eid}, this.f_str_pathReporteGeneralOperationCompleted, userState);
        }
        
        private void Onf_str_pathReporteGeneralOperationCompleted(object arg) {
            if ((this.f_str_pathReporteGeneralCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.f_str_pathReporteGeneralCompleted(this, new f_str_pathReporteGeneralCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_pathReporteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_pathReporteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_pathReporteDocumentoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_pathReporteDocumentoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class f_str_pathReporteGeneralCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal f_str_pathReporteGeneralCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
    public delegate void f_str_pathReporteCompletedEventHandler(object sender, f_str_pathReporteCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_pathReporteDocumentoCompletedEventHandler(object sender, f_str_pathReporteDocumentoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void f_str_pathReporteGeneralCompletedEventHandler(object sender, f_str_pathReporteGeneralCompletedEventArgs e);
}
