namespace Draderel.Marketplace.Auvito {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class LoginInformation : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string auctionUsernameField;
        
        private string auctionPasswordField;
        
        private string serviceProviderField;
        
        private string servicePasswordField;
        
        private string serviceUserIDField;
        
        private string serviceTokenField;
        
        private string userTokenField;
        
        private string languageField;
        
        private System.Nullable<bool> testField;

        private bool testFieldSpecified;

        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string AuctionUsername {
            get {
                return this.auctionUsernameField;
            }
            set {
                this.auctionUsernameField = value;
                this.RaisePropertyChanged("AuctionUsername");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string AuctionPassword {
            get {
                return this.auctionPasswordField;
            }
            set {
                this.auctionPasswordField = value;
                this.RaisePropertyChanged("AuctionPassword");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ServiceProvider {
            get {
                return this.serviceProviderField;
            }
            set {
                this.serviceProviderField = value;
                this.RaisePropertyChanged("ServiceProvider");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ServicePassword {
            get {
                return this.servicePasswordField;
            }
            set {
                this.servicePasswordField = value;
                this.RaisePropertyChanged("ServicePassword");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ServiceUserID {
            get {
                return this.serviceUserIDField;
            }
            set {
                this.serviceUserIDField = value;
                this.RaisePropertyChanged("ServiceUserID");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ServiceToken {
            get {
                return this.serviceTokenField;
            }
            set {
                this.serviceTokenField = value;
                this.RaisePropertyChanged("ServiceToken");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string UserToken {
            get {
                return this.userTokenField;
            }
            set {
                this.userTokenField = value;
                this.RaisePropertyChanged("UserToken");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
                this.RaisePropertyChanged("Language");
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> Test {
            get {
                return this.testField;
            }
            set {
                this.testField = value;
                this.RaisePropertyChanged("Test");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool TestSpecified {
            get {
                return this.testFieldSpecified;
            }
            set {
                this.testFieldSpecified = value;
                this.RaisePropertyChanged("TestSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class PriceOffersResponseType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private PriceOfferType[] priceOffersField;
        
        private int priceOfferChangeField;

        private bool priceOfferChangeFieldSpecified;

        public PriceOfferType[] PriceOffers {
            get {
                return this.priceOffersField;
            }
            set {
                this.priceOffersField = value;
                this.RaisePropertyChanged("PriceOffers");
            }
        }
        
        public int PriceOfferChange {
            get {
                return this.priceOfferChangeField;
            }
            set {
                this.priceOfferChangeField = value;
                this.RaisePropertyChanged("PriceOfferChange");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool PriceOfferChangeSpecified {
            get {
                return this.priceOfferChangeFieldSpecified;
            }
            set {
                this.priceOfferChangeFieldSpecified = value;
                this.RaisePropertyChanged("PriceOfferChangeSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class PriceOfferType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int offerIDField;
        
        private MemberDetailsResponseType memberField;
        
        private System.DateTime dateField;
        
        private int acceptedField;
        
        private int initiatorField;
        
        private int quantityField;
        
        private double amountField;
        
        private int auctionIDField;
        
        public int OfferID {
            get {
                return this.offerIDField;
            }
            set {
                this.offerIDField = value;
                this.RaisePropertyChanged("OfferID");
            }
        }
        
        public MemberDetailsResponseType Member {
            get {
                return this.memberField;
            }
            set {
                this.memberField = value;
                this.RaisePropertyChanged("Member");
            }
        }
        
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
                this.RaisePropertyChanged("Date");
            }
        }
        
        public int Accepted {
            get {
                return this.acceptedField;
            }
            set {
                this.acceptedField = value;
                this.RaisePropertyChanged("Accepted");
            }
        }
        
        public int Initiator {
            get {
                return this.initiatorField;
            }
            set {
                this.initiatorField = value;
                this.RaisePropertyChanged("Initiator");
            }
        }
        
        public int Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
                this.RaisePropertyChanged("Quantity");
            }
        }
        
        public double Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
                this.RaisePropertyChanged("Amount");
            }
        }
        
        public int AuctionID {
            get {
                return this.auctionIDField;
            }
            set {
                this.auctionIDField = value;
                this.RaisePropertyChanged("AuctionID");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class MemberDetailsResponseType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int memberIDField;
        
        private string memberNameField;
        
        private string memberEmailField;
        
        private AdressType adressField;
        
        private AdressType deliveryAdressField;
        
        private string faultField;
        
        public int MemberID {
            get {
                return this.memberIDField;
            }
            set {
                this.memberIDField = value;
                this.RaisePropertyChanged("MemberID");
            }
        }
        
        public string MemberName {
            get {
                return this.memberNameField;
            }
            set {
                this.memberNameField = value;
                this.RaisePropertyChanged("MemberName");
            }
        }
        
        public string MemberEmail {
            get {
                return this.memberEmailField;
            }
            set {
                this.memberEmailField = value;
                this.RaisePropertyChanged("MemberEmail");
            }
        }
        
        public AdressType Adress {
            get {
                return this.adressField;
            }
            set {
                this.adressField = value;
                this.RaisePropertyChanged("Adress");
            }
        }
        
        public AdressType DeliveryAdress {
            get {
                return this.deliveryAdressField;
            }
            set {
                this.deliveryAdressField = value;
                this.RaisePropertyChanged("DeliveryAdress");
            }
        }
        
        public string Fault {
            get {
                return this.faultField;
            }
            set {
                this.faultField = value;
                this.RaisePropertyChanged("Fault");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class AdressType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string lastnameField;
        
        private string firstnameField;
        
        private string streetField;
        
        private string cityField;
        
        private string zipField;
        
        private string countryField;
        
        private string companyField;
        
        public string Lastname {
            get {
                return this.lastnameField;
            }
            set {
                this.lastnameField = value;
                this.RaisePropertyChanged("Lastname");
            }
        }
        
        public string Firstname {
            get {
                return this.firstnameField;
            }
            set {
                this.firstnameField = value;
                this.RaisePropertyChanged("Firstname");
            }
        }
        
        public string Street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
                this.RaisePropertyChanged("Street");
            }
        }
        
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
                this.RaisePropertyChanged("City");
            }
        }
        
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
                this.RaisePropertyChanged("Zip");
            }
        }
        
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
                this.RaisePropertyChanged("Country");
            }
        }
        
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
                this.RaisePropertyChanged("Company");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class PriceOffersRequestType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int offerIDField;

        private bool offerIDFieldSpecified;
        
        private int auctionIDField;

        private bool auctionIDFieldSpecified;
        
        private bool acceptedField;

        private bool acceptedFieldSpecified;
        
        private bool showAllOffersField;

        private bool showAllOffersFieldSpecified;
        
        public int OfferID {
            get {
                return this.offerIDField;
            }
            set {
                this.offerIDField = value;
                this.RaisePropertyChanged("OfferID");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool OfferIDSpecified {
            get {
                return this.offerIDFieldSpecified;
            }
            set {
                this.offerIDFieldSpecified = value;
                this.RaisePropertyChanged("OfferIDSpecified");
            }
        }
        
        public int AuctionID {
            get {
                return this.auctionIDField;
            }
            set {
                this.auctionIDField = value;
                this.RaisePropertyChanged("AuctionID");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AuctionIDSpecified {
            get {
                return this.auctionIDFieldSpecified;
            }
            set {
                this.auctionIDFieldSpecified = value;
                this.RaisePropertyChanged("AuctionIDSpecified");
            }
        }
        
        public bool Accepted {
            get {
                return this.acceptedField;
            }
            set {
                this.acceptedField = value;
                this.RaisePropertyChanged("Accepted");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool AcceptedSpecified {
            get {
                return this.acceptedFieldSpecified;
            }
            set {
                this.acceptedFieldSpecified = value;
                this.RaisePropertyChanged("AcceptedSpecified");
            }
        }
        
        public bool ShowAllOffers {
            get {
                return this.showAllOffersField;
            }
            set {
                this.showAllOffersField = value;
                this.RaisePropertyChanged("ShowAllOffers");
            }
        }

        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool ShowAllOffersSpecified {
            get {
                return this.showAllOffersFieldSpecified;
            }
            set {
                this.showAllOffersFieldSpecified = value;
                this.RaisePropertyChanged("ShowAllOffersSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="auvito")]
    public partial class FeeType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string nameField;
        
        private double priceField;
        
        private System.DateTime expiresField;
        
        private string descriptionField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        public double Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
                this.RaisePropertyChanged("Price");
            }
        }
        
        public System.DateTime Expires {
            get {
                return this.expiresField;
            }
            set {
                this.expiresField = value;
                this.RaisePropertyChanged("Expires");
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("Description");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
