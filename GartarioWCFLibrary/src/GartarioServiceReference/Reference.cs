namespace GartarioWCFLibrary.GartarioServiceReference {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoSubDevice", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoSubDevice : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] aucDeviceNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] aucFCField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strConnectionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strInstanceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucInstanceField;
        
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
        public byte[] aucDeviceNumber {
            get {
                return this.aucDeviceNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.aucDeviceNumberField, value) != true)) {
                    this.aucDeviceNumberField = value;
                    this.RaisePropertyChanged("aucDeviceNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] aucFC {
            get {
                return this.aucFCField;
            }
            set {
                if ((object.ReferenceEquals(this.aucFCField, value) != true)) {
                    this.aucFCField = value;
                    this.RaisePropertyChanged("aucFC");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string strConnectionName {
            get {
                return this.strConnectionNameField;
            }
            set {
                if ((object.ReferenceEquals(this.strConnectionNameField, value) != true)) {
                    this.strConnectionNameField = value;
                    this.RaisePropertyChanged("strConnectionName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string strInstanceName {
            get {
                return this.strInstanceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.strInstanceNameField, value) != true)) {
                    this.strInstanceNameField = value;
                    this.RaisePropertyChanged("strInstanceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte ucInstance {
            get {
                return this.ucInstanceField;
            }
            set {
                if ((this.ucInstanceField.Equals(value) != true)) {
                    this.ucInstanceField = value;
                    this.RaisePropertyChanged("ucInstance");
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
}

namespace GartarioWCFLibrary.GartarioServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GartarioServiceClient : System.ServiceModel.DuplexClientBase<GartarioWCFLibrary.GartarioServiceReference.IGartarioService>, GartarioWCFLibrary.GartarioServiceReference.IGartarioService {
        public GartarioServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public GartarioServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public GartarioServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public GartarioServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public GartarioServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress) {
            return base.Channel.ChangeAddress(strPortName, aucLink, ucNewAddress);
        }
        
        public GartarioWCFLibrary.GartarioServiceReference.ReturnReadParam ReadParam(string strPortName, byte[] aucLink) {
            return base.Channel.ReadParam(strPortName, aucLink);
        }
        
        public GartarioWCFLibrary.GartarioServiceReference.ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink) {
            return base.Channel.ReadParamAssembly(strPortName, aucLink);
        }
        
        public uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue) {
            return base.Channel.WriteParam(strPortName, aucLink, ulValue);
        }
        
        public uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC) {
            return base.Channel.SendFunctionCode(strPortName, aucLink, ucFC);
        }
        
        public uint DoOrder(string strPortName, byte[] aucLink, byte ucOC) {
            return base.Channel.DoOrder(strPortName, aucLink, ucOC);
        }
        
        public System.DateTime GetServerDateTime() {
            return base.Channel.GetServerDateTime();
        }
    }
}

namespace GartarioWCFLibrary.GartarioServiceReference {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Information", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParam))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoSendFunction))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GartarioWCFLibrary.GartarioServiceReference.InfoOther))]
    public class Information : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] m_aucLinkField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object m_oObjectField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string m_strPortNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private uint m_unInfoTypField;
        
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
        public byte[] m_aucLink {
            get {
                return this.m_aucLinkField;
            }
            set {
                if ((object.ReferenceEquals(this.m_aucLinkField, value) != true)) {
                    this.m_aucLinkField = value;
                    this.RaisePropertyChanged("m_aucLink");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object m_oObject {
            get {
                return this.m_oObjectField;
            }
            set {
                if ((object.ReferenceEquals(this.m_oObjectField, value) != true)) {
                    this.m_oObjectField = value;
                    this.RaisePropertyChanged("m_oObject");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string m_strPortName {
            get {
                return this.m_strPortNameField;
            }
            set {
                if ((object.ReferenceEquals(this.m_strPortNameField, value) != true)) {
                    this.m_strPortNameField = value;
                    this.RaisePropertyChanged("m_strPortName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unInfoTyp {
            get {
                return this.m_unInfoTypField;
            }
            set {
                if ((this.m_unInfoTypField.Equals(value) != true)) {
                    this.m_unInfoTypField = value;
                    this.RaisePropertyChanged("m_unInfoTyp");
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
        
        /// <summary>
        /// Information types of a model file read back (XMLFileRead); each has the value of the
        /// InformationTyp the service sends for the same change, Exception one of its own
        /// </summary>
        public enum Typ : uint {
            
            GSDN = 0,
            
            Device = 2,
            
            GroupSubDevice = 4,
            
            SubDevice = 6,
            
            GroupParamAssembly = 8,
            
            ParamAssembly = 9,
            
            Param = 10,
            
            ParamValue = 11,
            
            DataloggerParamLinkList = 12,
            
            DataloggerParamValueList = 13,
            
            ActualParamLinkList = 15,
            
            ActualParamValueList = 16,
            
            Exception = 21,
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnReadParam", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class ReturnReadParam : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong m_ulValueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private uint m_unRCField;
        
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
        public ulong m_ulValue {
            get {
                return this.m_ulValueField;
            }
            set {
                if ((this.m_ulValueField.Equals(value) != true)) {
                    this.m_ulValueField = value;
                    this.RaisePropertyChanged("m_ulValue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unRC {
            get {
                return this.m_unRCField;
            }
            set {
                if ((this.m_unRCField.Equals(value) != true)) {
                    this.m_unRCField = value;
                    this.RaisePropertyChanged("m_unRC");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnReadParamAssembly", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class ReturnReadParamAssembly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] m_aucParamIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong[] m_aulValueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private uint m_unRCField;
        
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
        public byte[] m_aucParamID {
            get {
                return this.m_aucParamIDField;
            }
            set {
                if ((object.ReferenceEquals(this.m_aucParamIDField, value) != true)) {
                    this.m_aucParamIDField = value;
                    this.RaisePropertyChanged("m_aucParamID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong[] m_aulValue {
            get {
                return this.m_aulValueField;
            }
            set {
                if ((object.ReferenceEquals(this.m_aulValueField, value) != true)) {
                    this.m_aulValueField = value;
                    this.RaisePropertyChanged("m_aulValue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unRC {
            get {
                return this.m_unRCField;
            }
            set {
                if ((this.m_unRCField.Equals(value) != true)) {
                    this.m_unRCField = value;
                    this.RaisePropertyChanged("m_unRC");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoDevice", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoDevice : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] aucDeviceNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] aucFCField;
        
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
        public byte[] aucDeviceNumber {
            get {
                return this.aucDeviceNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.aucDeviceNumberField, value) != true)) {
                    this.aucDeviceNumberField = value;
                    this.RaisePropertyChanged("aucDeviceNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] aucFC {
            get {
                return this.aucFCField;
            }
            set {
                if ((object.ReferenceEquals(this.aucFCField, value) != true)) {
                    this.aucFCField = value;
                    this.RaisePropertyChanged("aucFC");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoGroupSubDevice", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoGroupSubDevice : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strGroupSubDeviceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucGroupSubDeviceIDField;
        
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
        public string strGroupSubDeviceName {
            get {
                return this.strGroupSubDeviceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.strGroupSubDeviceNameField, value) != true)) {
                    this.strGroupSubDeviceNameField = value;
                    this.RaisePropertyChanged("strGroupSubDeviceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte ucGroupSubDeviceID {
            get {
                return this.ucGroupSubDeviceIDField;
            }
            set {
                if ((this.ucGroupSubDeviceIDField.Equals(value) != true)) {
                    this.ucGroupSubDeviceIDField = value;
                    this.RaisePropertyChanged("ucGroupSubDeviceID");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoGroupParamAssembly", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoGroupParamAssembly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strGroupParamAssemblyNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucGroupParamAssemblyIDField;
        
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
        public string strGroupParamAssemblyName {
            get {
                return this.strGroupParamAssemblyNameField;
            }
            set {
                if ((object.ReferenceEquals(this.strGroupParamAssemblyNameField, value) != true)) {
                    this.strGroupParamAssemblyNameField = value;
                    this.RaisePropertyChanged("strGroupParamAssemblyName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte ucGroupParamAssemblyID {
            get {
                return this.ucGroupParamAssemblyIDField;
            }
            set {
                if ((this.ucGroupParamAssemblyIDField.Equals(value) != true)) {
                    this.ucGroupParamAssemblyIDField = value;
                    this.RaisePropertyChanged("ucGroupParamAssemblyID");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoParamAssembly", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoParamAssembly : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strInstanceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucInstanceField;
        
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
        public string strInstanceName {
            get {
                return this.strInstanceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.strInstanceNameField, value) != true)) {
                    this.strInstanceNameField = value;
                    this.RaisePropertyChanged("strInstanceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte ucInstance {
            get {
                return this.ucInstanceField;
            }
            set {
                if ((this.ucInstanceField.Equals(value) != true)) {
                    this.ucInstanceField = value;
                    this.RaisePropertyChanged("ucInstance");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoParam", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoParam : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool bChangedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string strSymbolField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucParamIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulDefaultField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulMaxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulMinField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulPropertyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulValueField;
        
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
        public bool bChanged {
            get {
                return this.bChangedField;
            }
            set {
                if ((this.bChangedField.Equals(value) != true)) {
                    this.bChangedField = value;
                    this.RaisePropertyChanged("bChanged");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string strSymbol {
            get {
                return this.strSymbolField;
            }
            set {
                if ((object.ReferenceEquals(this.strSymbolField, value) != true)) {
                    this.strSymbolField = value;
                    this.RaisePropertyChanged("strSymbol");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte ucParamID {
            get {
                return this.ucParamIDField;
            }
            set {
                if ((this.ucParamIDField.Equals(value) != true)) {
                    this.ucParamIDField = value;
                    this.RaisePropertyChanged("ucParamID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulDefault {
            get {
                return this.ulDefaultField;
            }
            set {
                if ((this.ulDefaultField.Equals(value) != true)) {
                    this.ulDefaultField = value;
                    this.RaisePropertyChanged("ulDefault");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulMax {
            get {
                return this.ulMaxField;
            }
            set {
                if ((this.ulMaxField.Equals(value) != true)) {
                    this.ulMaxField = value;
                    this.RaisePropertyChanged("ulMax");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulMin {
            get {
                return this.ulMinField;
            }
            set {
                if ((this.ulMinField.Equals(value) != true)) {
                    this.ulMinField = value;
                    this.RaisePropertyChanged("ulMin");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulProperty {
            get {
                return this.ulPropertyField;
            }
            set {
                if ((this.ulPropertyField.Equals(value) != true)) {
                    this.ulPropertyField = value;
                    this.RaisePropertyChanged("ulProperty");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulValue {
            get {
                return this.ulValueField;
            }
            set {
                if ((this.ulValueField.Equals(value) != true)) {
                    this.ulValueField = value;
                    this.RaisePropertyChanged("ulValue");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoParamValue", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoParamValue : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool bChangedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime oDateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong ulValueField;
        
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
        public bool bChanged {
            get {
                return this.bChangedField;
            }
            set {
                if ((this.bChangedField.Equals(value) != true)) {
                    this.bChangedField = value;
                    this.RaisePropertyChanged("bChanged");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime oDateTime {
            get {
                return this.oDateTimeField;
            }
            set {
                if ((this.oDateTimeField.Equals(value) != true)) {
                    this.oDateTimeField = value;
                    this.RaisePropertyChanged("oDateTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ulValue {
            get {
                return this.ulValueField;
            }
            set {
                if ((this.ulValueField.Equals(value) != true)) {
                    this.ulValueField = value;
                    this.RaisePropertyChanged("ulValue");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoParamValueList", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoParamValueList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ulong[] aulValueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime oDateTimeField;
        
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
        public ulong[] aulValue {
            get {
                return this.aulValueField;
            }
            set {
                if ((object.ReferenceEquals(this.aulValueField, value) != true)) {
                    this.aulValueField = value;
                    this.RaisePropertyChanged("aulValue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime oDateTime {
            get {
                return this.oDateTimeField;
            }
            set {
                if ((this.oDateTimeField.Equals(value) != true)) {
                    this.oDateTimeField = value;
                    this.RaisePropertyChanged("oDateTime");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoParamLinkList", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoParamLinkList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[][] aucValueField;
        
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
        public byte[][] aucValue {
            get {
                return this.aucValueField;
            }
            set {
                if ((object.ReferenceEquals(this.aucValueField, value) != true)) {
                    this.aucValueField = value;
                    this.RaisePropertyChanged("aucValue");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoSendFunction", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoSendFunction : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte ucFCField;
        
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
        public byte ucFC {
            get {
                return this.ucFCField;
            }
            set {
                if ((this.ucFCField.Equals(value) != true)) {
                    this.ucFCField = value;
                    this.RaisePropertyChanged("ucFC");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="InfoOther", Namespace="http://schemas.datacontract.org/2004/07/GartarioServiceLibrary.Data")]
    public class InfoOther : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] astrDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] aucDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private uint m_unInfoOtherTypField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private uint m_unReturnCodeField;
        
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
        public string[] astrData {
            get {
                return this.astrDataField;
            }
            set {
                if ((object.ReferenceEquals(this.astrDataField, value) != true)) {
                    this.astrDataField = value;
                    this.RaisePropertyChanged("astrData");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] aucData {
            get {
                return this.aucDataField;
            }
            set {
                if ((object.ReferenceEquals(this.aucDataField, value) != true)) {
                    this.aucDataField = value;
                    this.RaisePropertyChanged("aucData");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unInfoOtherTyp {
            get {
                return this.m_unInfoOtherTypField;
            }
            set {
                if ((this.m_unInfoOtherTypField.Equals(value) != true)) {
                    this.m_unInfoOtherTypField = value;
                    this.RaisePropertyChanged("m_unInfoOtherTyp");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unReturnCode {
            get {
                return this.m_unReturnCodeField;
            }
            set {
                if ((this.m_unReturnCodeField.Equals(value) != true)) {
                    this.m_unReturnCodeField = value;
                    this.RaisePropertyChanged("m_unReturnCode");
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
}

namespace GartarioWCFLibrary.GartarioServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="GartarioServiceReference.IGartarioService", CallbackContract=typeof(GartarioWCFLibrary.GartarioServiceReference.IGartarioServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IGartarioService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/ChangeAddress", ReplyAction="http://tempuri.org/IGartarioService/ChangeAddressResponse")]
        uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/ReadParam", ReplyAction="http://tempuri.org/IGartarioService/ReadParamResponse")]
        GartarioWCFLibrary.GartarioServiceReference.ReturnReadParam ReadParam(string strPortName, byte[] aucLink);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/ReadParamAssembly", ReplyAction="http://tempuri.org/IGartarioService/ReadParamAssemblyResponse")]
        GartarioWCFLibrary.GartarioServiceReference.ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/WriteParam", ReplyAction="http://tempuri.org/IGartarioService/WriteParamResponse")]
        uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/SendFunctionCode", ReplyAction="http://tempuri.org/IGartarioService/SendFunctionCodeResponse")]
        uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/DoOrder", ReplyAction="http://tempuri.org/IGartarioService/DoOrderResponse")]
        uint DoOrder(string strPortName, byte[] aucLink, byte ucOC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGartarioService/GetServerDateTime", ReplyAction="http://tempuri.org/IGartarioService/GetServerDateTimeResponse")]
        System.DateTime GetServerDateTime();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IGartarioServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IGartarioService/NewInfo")]
        void NewInfo(GartarioWCFLibrary.GartarioServiceReference.Information oInformation);
    }
}
