namespace Installer.LicensingService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientInfoDTO", Namespace="http://schemas.datacontract.org/2004/07/LicensingSrv")]
    [System.SerializableAttribute()]
    internal partial class ClientInfoDTO : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string DatabaseNameField;
        
        private string HWIDField;
        
        private string InstanceNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal string DatabaseName {
            get {
                return this.DatabaseNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DatabaseNameField, value) != true)) {
                    this.DatabaseNameField = value;
                    this.RaisePropertyChanged("DatabaseName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal string HWID {
            get {
                return this.HWIDField;
            }
            set {
                if ((object.ReferenceEquals(this.HWIDField, value) != true)) {
                    this.HWIDField = value;
                    this.RaisePropertyChanged("HWID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal string InstanceName {
            get {
                return this.InstanceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.InstanceNameField, value) != true)) {
                    this.InstanceNameField = value;
                    this.RaisePropertyChanged("InstanceName");
                }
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenceDTO", Namespace="http://schemas.datacontract.org/2004/07/LicensingSrv")]
    [System.SerializableAttribute()]
    internal partial class LicenceDTO : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] AddinsField;
        
        private int CustomerIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsNewField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] LicenceDataField;
        
        private int LicenceIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string[] Addins {
            get {
                return this.AddinsField;
            }
            set {
                if ((object.ReferenceEquals(this.AddinsField, value) != true)) {
                    this.AddinsField = value;
                    this.RaisePropertyChanged("Addins");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal int CustomerID {
            get {
                return this.CustomerIDField;
            }
            set {
                if ((this.CustomerIDField.Equals(value) != true)) {
                    this.CustomerIDField = value;
                    this.RaisePropertyChanged("CustomerID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal bool IsNew {
            get {
                return this.IsNewField;
            }
            set {
                if ((this.IsNewField.Equals(value) != true)) {
                    this.IsNewField = value;
                    this.RaisePropertyChanged("IsNew");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal byte[] LicenceData {
            get {
                return this.LicenceDataField;
            }
            set {
                if ((object.ReferenceEquals(this.LicenceDataField, value) != true)) {
                    this.LicenceDataField = value;
                    this.RaisePropertyChanged("LicenceData");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal int LicenceID {
            get {
                return this.LicenceIDField;
            }
            set {
                if ((this.LicenceIDField.Equals(value) != true)) {
                    this.LicenceIDField = value;
                    this.RaisePropertyChanged("LicenceID");
                }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicensingService.ILicensing")]
    internal interface ILicensing {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicensing/License", ReplyAction="http://tempuri.org/ILicensing/LicenseResponse")]
        LicenceDTO License(ClientInfoDTO clientInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicensing/License", ReplyAction="http://tempuri.org/ILicensing/LicenseResponse")]
        System.Threading.Tasks.Task<LicenceDTO> LicenseAsync(ClientInfoDTO clientInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicensing/CreateLicenceFor", ReplyAction="http://tempuri.org/ILicensing/CreateLicenceForResponse")]
        LicenceDTO CreateLicenceFor(int templateID, ClientInfoDTO clientInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicensing/CreateLicenceFor", ReplyAction="http://tempuri.org/ILicensing/CreateLicenceForResponse")]
        System.Threading.Tasks.Task<LicenceDTO> CreateLicenceForAsync(int templateID, ClientInfoDTO clientInfo);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal partial class LicensingClient : System.ServiceModel.ClientBase<ILicensing>, ILicensing {
        
        public LicensingClient() {
        }
        
        public LicensingClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicensingClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicensingClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicensingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public LicenceDTO License(ClientInfoDTO clientInfo) {
            return base.Channel.License(clientInfo);
        }
        
        public System.Threading.Tasks.Task<LicenceDTO> LicenseAsync(ClientInfoDTO clientInfo) {
            return base.Channel.LicenseAsync(clientInfo);
        }
        
        public LicenceDTO CreateLicenceFor(int templateID, ClientInfoDTO clientInfo) {
            return base.Channel.CreateLicenceFor(templateID, clientInfo);
        }
        
        public System.Threading.Tasks.Task<LicenceDTO> CreateLicenceForAsync(int templateID, ClientInfoDTO clientInfo) {
            return base.Channel.CreateLicenceForAsync(templateID, clientInfo);
        }
    }
}
