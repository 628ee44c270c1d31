namespace MacroTube.MacroTubeWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MacroTubeServiceSoap", Namespace="http://services.vendor.example/")]
    public partial class MacroTubeService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetApplicationVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProviderListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetProviderSummaryListOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public MacroTubeService() {
            this.Url = global::MacroTube.Properties.Settings.Default.MacroTube_MacroTubeWebService_MacroTubeService;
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
                if (((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false) 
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
        
        public event GetApplicationVersionCompletedEventHandler GetApplicationVersionCompleted;
        
        public event GetProviderListCompletedEventHandler GetProviderListCompleted;
        
        public event GetProviderSummaryListCompletedEventHandler GetProviderSummaryListCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.vendor.example/GetApplicationVersion", RequestNamespace="http://services.vendor.example/", ResponseNamespace="http://services.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ApplicationVersion")]
        public ApplicationVersion GetApplicationVersion(bool isWin64) {
            object[] results = this.Invoke("GetApplicationVersion", new object[] {
                        isWin64});
            return ((ApplicationVersion)(results[0]));
        }
        
        public void GetApplicationVersionAsync(bool isWin64) {
            this.GetApplicationVersionAsync(isWin64, null);
        }
        
        public void GetApplicationVersionAsync(bool isWin64, object userState) {
            if ((this.GetApplicationVersionOperationCompleted == null)) {
                this.GetApplicationVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetApplicationVersionOperationCompleted);
            }
            this.InvokeAsync("GetApplicationVersion", new object[] {
                        isWin64}, this.GetApplicationVersionOperationCompleted, userState);
        }
        
        private void OnGetApplicationVersionOperationCompleted(object arg) {
            if ((this.GetApplicationVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetApplicationVersionCompleted(this, new GetApplicationVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.vendor.example/GetProviderList", RequestNamespace="http://services.vendor.example/", ResponseNamespace="http://services.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ProviderList")]
        public Provider[] GetProviderList() {
            object[] results = this.Invoke("GetProviderList", new object[0]);
            return ((Provider[])(results[0]));
        }
        
        public void GetProviderListAsync() {
            this.GetProviderListAsync(null);
        }
        
        public void GetProviderListAsync(object userState) {
            if ((this.GetProviderListOperationCompleted == null)) {
                this.GetProviderListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProviderListOperationCompleted);
            }
            this.InvokeAsync("GetProviderList", new object[0], this.GetProviderListOperationCompleted, userState);
        }
        
        private void OnGetProviderListOperationCompleted(object arg) {
            if ((this.GetProviderListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProviderListCompleted(this, new GetProviderListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.vendor.example/GetProviderSummaryList", RequestNamespace="http://services.vendor.example/", ResponseNamespace="http://services.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ProviderVersionList")]
        public ProviderSummary[] GetProviderSummaryList() {
            object[] results = this.Invoke("GetProviderSummaryList", new object[0]);
            return ((ProviderSummary[])(results[0]));
        }
        
        public void GetProviderSummaryListAsync() {
            this.GetProviderSummaryListAsync(null);
        }
        
        public void GetProviderSummaryListAsync(object userState) {
            if ((this.GetProviderSummaryListOperationCompleted == null)) {
                this.GetProviderSummaryListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetProviderSummaryListOperationCompleted);
            }
            this.InvokeAsync("GetProviderSummaryList", new object[0], this.GetProviderSummaryListOperationCompleted, userState);
        }
        
        private void OnGetProviderSummaryListOperationCompleted(object arg) {
            if ((this.GetProviderSummaryListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetProviderSummaryListCompleted(this, new GetProviderSummaryListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Provider))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.vendor.example/")]
    public partial class ProviderSummary {
        
        private string idField;
        
        private float versionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.vendor.example/")]
    public partial class Provider : ProviderSummary {
        
        private string descriptionField;
        
        private string imageUrlField;
        
        private string nameField;
        
        private string updateUrlField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ImageUrl {
            get {
                return this.imageUrlField;
            }
            set {
                this.imageUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UpdateUrl {
            get {
                return this.updateUrlField;
            }
            set {
                this.updateUrlField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.vendor.example/")]
    public partial class ApplicationVersion {
        
        private string updateUrlField;
        
        private string versionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UpdateUrl {
            get {
                return this.updateUrlField;
            }
            set {
                this.updateUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
