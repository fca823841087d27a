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
