namespace Draderel.Marketplace.DaWanda.Schema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://dawanda.com/api/resources/schemas/Orders")]
    public partial class Order_status {
        
        private int marked_as_paid_atField;
        
        private bool marked_as_paid_atFieldSpecified;
        
        private int sent_atField;
        
        private bool sent_atFieldSpecified;
        
        private string sent_messageField;
        
        private bool sent_messageFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int marked_as_paid_at {
            get {
                return this.marked_as_paid_atField;
            }
            set {
                this.marked_as_paid_atField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool marked_as_paid_atSpecified {
            get {
                return this.marked_as_paid_atFieldSpecified;
            }
            set {
                this.marked_as_paid_atFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int sent_at {
            get {
                return this.sent_atField;
            }
            set {
                this.sent_atField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sent_atSpecified {
            get {
                return this.sent_atFieldSpecified;
            }
            set {
                this.sent_atFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sent_message {
            get {
                return this.sent_messageField;
            }
            set {
                this.sent_messageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sent_messageSpecified {
            get {
                return this.sent_messageFieldSpecified;
            }
            set {
                this.sent_messageFieldSpecified = value;
            }
        }
    }
}
