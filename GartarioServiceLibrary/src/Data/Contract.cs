/*
 * Defines the contract between the service and its clients as a duplex WCF contract that needs a
 * session. Most operations name their target by a port name and a link byte array, and answer with
 * a uint or a small result class. Changes of the service's model come back the other way through
 * the one-way NewInfo callback as Information objects. Each Information carries one of the Info*
 * classes below in an object-typed member.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GartarioServiceLibrary.Data
{
    /// <summary>
    /// Service contract of the Gartario service, a duplex session contract
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IGartarioServiceCallback))]
    public interface IGartarioService
    {
        [OperationContract]
        uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress);

        /// <summary>
        /// The value comes back raw in m_ulValue beside m_unRC. The example client turns it into
        /// text with the parameter's own converters before showing it.
        /// </summary>
        [OperationContract]
        ReturnReadParam ReadParam(string strPortName, byte[] aucLink);

        /// <summary>
        /// The answer holds the two arrays m_aucParamID and m_aulValue.
        /// </summary>
        [OperationContract]
        ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink);

        [OperationContract]
        uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue);

        [OperationContract]
        uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC);

        [OperationContract]
        uint DoOrder(string strPortName, byte[] aucLink, byte ucOC);

        [OperationContract]
        DateTime GetServerDateTime();
    }

    /// <summary>
    /// Callback contract: every change of the model reaches the client as one Information
    /// </summary>
    public interface IGartarioServiceCallback
    {
        /// <summary>
        /// Being one-way, the call sends no reply, so the service does not wait for the client to
        /// handle the message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NewInfo(Information oInformation);
    }

    /// <summary>
    /// m_oObject is typed object, so DataContractSerializer can only send a payload whose class is
    /// listed in these KnownType attributes. A new payload class must be added here, or sending it
    /// fails with a serialization error.
    /// </summary>
    [DataContract]
    [KnownType(typeof(InfoDevice))]
    [KnownType(typeof(InfoGroupSubDevice))]
    [KnownType(typeof(InfoSubDevice))]
    [KnownType(typeof(InfoGroupParamAssembly))]
    [KnownType(typeof(InfoParamAssembly))]
    [KnownType(typeof(InfoParam))]
    [KnownType(typeof(InfoParamValue))]
    [KnownType(typeof(InfoParamValueList))]
    [KnownType(typeof(InfoParamLinkList))]
    [KnownType(typeof(InfoSendFunction))]
    [KnownType(typeof(InfoOther))]
    public class Information
    {
        [DataMember] public uint m_unInfoTyp;
        [DataMember] public string m_strPortName;
        [DataMember] public byte[] m_aucLink;
        /// <summary>
        /// Inform.cs chooses the class by the kind of change: InfoDevice for AddDevice,
        /// InfoParamValue for ParamChanged, InfoOther for SendOtherInfos, and null for removals and
        /// refreshes.
        /// </summary>
        [DataMember] public object m_oObject;
    }

    [DataContract]
    public class ReturnReadParam
    {
        /// <summary>
        /// The example client casts this value to ReturnCode to print it.
        /// </summary>
        [DataMember] public uint m_unRC;
        [DataMember] public ulong m_ulValue;
    }

    [DataContract]
    public class ReturnReadParamAssembly
    {
        [DataMember] public uint m_unRC;
        [DataMember] public byte[] m_aucParamID;
        [DataMember] public ulong[] m_aulValue;
    }

    [DataContract]
    public class InfoDevice
    {
        /// <summary>
        /// Inform.cs fills this with the device's aoFC, cast element by element to byte.
        /// </summary>
        [DataMember] public byte[] aucDeviceNumber;
        [DataMember] public byte[] aucFC;
    }

    [DataContract]
    public class InfoGroupSubDevice
    {
        [DataMember] public byte ucGroupSubDeviceID;
        [DataMember] public string strGroupSubDeviceName;
    }

    [DataContract]
    public class InfoSubDevice
    {
        [DataMember] public byte ucInstance;
        [DataMember] public byte[] aucDeviceNumber;
        [DataMember] public byte[] aucFC;
        [DataMember] public string strInstanceName;
        [DataMember] public string strConnectionName;
    }

    [DataContract]
    public class InfoGroupParamAssembly
    {
        [DataMember] public byte ucGroupParamAssemblyID;
        [DataMember] public string strGroupParamAssemblyName;
    }

    [DataContract]
    public class InfoParamAssembly
    {
        [DataMember] public byte ucInstance;
        [DataMember] public string strInstanceName;
    }

    [DataContract]
    public class InfoParam
    {
        [DataMember] public byte ucParamID;
        /// <summary>
        /// Copied from the parameter's oProperty.ulProperty.
        /// </summary>
        [DataMember] public ulong ulProperty;
        [DataMember] public ulong ulDefault;
        [DataMember] public ulong ulMin;
        [DataMember] public ulong ulMax;
        [DataMember] public ulong ulValue;
        [DataMember] public string strSymbol;
        [DataMember] public bool bChanged;
    }

    [DataContract]
    public class InfoParamValue
    {
        [DataMember] public ulong ulValue;
        [DataMember] public bool bChanged;
        /// <summary>
        /// Inform.cs sets this to the service's local time (DateTime.Now) when it builds the
        /// message.
        /// </summary>
        [DataMember] public DateTime oDateTime;
    }

    [DataContract]
    public class InfoParamValueList
    {
        [DataMember] public ulong[] aulValue;
        /// <summary>
        /// Taken from the ParamSetEntry, so it is the entry's own time and not the time of sending.
        /// </summary>
        [DataMember] public DateTime oDateTime;
    }

    [DataContract]
    public class InfoParamLinkList
    {
        /// <summary>
        /// Holds one byte array per link, made by Link.GetArray, in the order of the model's list.
        /// </summary>
        [DataMember] public byte[][] aucValue;
    }

    [DataContract]
    public class InfoSendFunction
    {
        [DataMember] public byte ucFC;
    }

    [DataContract]
    public class InfoOther
    {
        /// <summary>
        /// Holds an InfoOtherTyp value. AddFirmware fills astrData. UpdateFirmware fills
        /// m_unReturnCode and a one-byte aucData.
        /// </summary>
        [DataMember] public uint m_unInfoOtherTyp;
        [DataMember] public string[] astrData;
        [DataMember] public byte[] aucData;
        [DataMember] public uint m_unReturnCode;
    }
}
