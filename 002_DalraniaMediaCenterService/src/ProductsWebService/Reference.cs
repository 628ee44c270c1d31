#pragma warning disable 1591

namespace Dalrania.MediaCenter.Service.ProductsWebService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProductsSoap", Namespace="http://services.dalrania.example/")]
    public partial class Products : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public Products() {
            this.Url = "http://services.dalrania.example/Products.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.dalrania.example/CreateClientID", RequestNamespace="http://services.dalrania.example/", ResponseNamespace="http://services.dalrania.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Guid CreateClientID() {
            object[] results = this.Invoke("CreateClientID", new object[0]);
            return ((System.Guid)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.dalrania.example/NotifyUsage", RequestNamespace="http://services.dalrania.example/", ResponseNamespace="http://services.dalrania.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void NotifyUsage(System.Guid clientID, System.Guid upgradeCode, string version) {
            this.Invoke("NotifyUsage", new object[] {
                        clientID,
                        upgradeCode,
                        version});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.dalrania.example/GetUpgradeInformation", RequestNamespace="http://services.dalrania.example/", ResponseNamespace="http://services.dalrania.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Product GetUpgradeInformation(System.Guid clientID, System.Guid upgradeCode, string version) {
            object[] results = this.Invoke("GetUpgradeInformation", new object[] {
                        clientID,
                        upgradeCode,
                        version});
            return ((Product)(results[0]));
        }
    }
}

#pragma warning restore 1591
