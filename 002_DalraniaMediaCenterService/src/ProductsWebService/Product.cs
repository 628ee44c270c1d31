#pragma warning disable 1591

namespace Dalrania.MediaCenter.Service.ProductsWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.dalrania.example/")]
    public class Product {
        
        private string nameField;
        
        private byte[] signature32Field;
        
        private byte[] signature64Field;
        
        private System.Guid upgradeCodeField;
        
        private string versionField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Signature32 {
            get {
                return this.signature32Field;
            }
            set {
                this.signature32Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Signature64 {
            get {
                return this.signature64Field;
            }
            set {
                this.signature64Field = value;
            }
        }
        
        /// <remarks/>
        public System.Guid UpgradeCode {
            get {
                return this.upgradeCodeField;
            }
            set {
                this.upgradeCodeField = value;
            }
        }
        
        /// <remarks/>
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

#pragma warning restore 1591
