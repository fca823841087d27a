/*
 * Keeps a list of publishers and sends Information records to them. Add stores a publisher under
 * the list lock, then calls Server.s_oPortList.InformAll with it after the lock is released. The
 * public AddInformation builds an Information from its arguments, logs it, checks the link and
 * object against the rules for the info type, and then delivers it. Delivery goes to one
 * publisher, or to every registered one when no publisher is given. Delivery holds the same lock,
 * so Add and Remove wait until a broadcast finishes.
 */
using System.Collections.Generic;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management;
using GartarioServiceLibrary.Data;

namespace GartarioServiceLibrary.Distribution
{
  internal class PublisherList
  {
    public void Add(Publisher oPublisher)
    {
      if (oPublisher != null)
      {
        lock (m_oPublisherList)
        {
          m_oPublisherList.Add(oPublisher);
        }
        Server.s_oPortList.InformAll(oPublisher);
      }
    }

    public void Remove(Publisher oPublisher)
    {
      if (oPublisher != null)
      {
        lock (m_oPublisherList)
        {
          m_oPublisherList.Remove(oPublisher);
        }
      }
    }

    public ReturnCode AddInformation(InformationTyp oInfoTyp, string strPortName, Link oLink, object oObject, Publisher oPublisher)
    {
      Information _oInformation = new Information();

      // The log entry is written before any check below, so rejected calls are logged too.
      m_oInformLogFile.AddInfo(oInfoTyp, strPortName, oLink, oObject, oPublisher);
      _oInformation.m_unInfoTyp = (uint)oInfoTyp;
      _oInformation.m_strPortName = strPortName;
      if (oLink == null)
      {
        _oInformation.m_aucLink = null;
      }
      else
      {
        // The Link is stored as the byte array from GetArray, not as the object.
        _oInformation.m_aucLink = oLink.GetArray();
      }
      _oInformation.m_oObject = oObject;
      // Catches values cast from integers that are not members of InformationTyp.
      if (System.Enum.IsDefined(typeof(InformationTyp), oInfoTyp) == false)
      {
        return ReturnCode.InformationTypInvalid;
      }
      if (strPortName == null)
      {
        return ReturnCode.InformationPortNameInvalid;
      }
      // Port and device types take neither link nor object. AddDevice needs an object but no link.
      // Sub-device types need a link but no object. SendOtherInfos is not checked. Any other
      // defined type needs both.
      switch (oInfoTyp)
      {
        case InformationTyp.AddPort:
        case InformationTyp.RemovePort:
        case InformationTyp.RemoveDevice:
        case InformationTyp.DeviceRefresh:
        case InformationTyp.DeviceUpToDate:
          if (oLink != null)
          {
            return ReturnCode.InformationLinkInvalid;
          }
          if (oObject != null)
          {
            return ReturnCode.InformationObjectInvalid;
          }
          AddInformation(_oInformation, oPublisher);
          break;
        case InformationTyp.AddDevice:
          if (oLink != null)
          {
            return ReturnCode.InformationLinkInvalid;
          }
          if (oObject == null)
          {
            return ReturnCode.InformationObjectInvalid;
          }
          AddInformation(_oInformation, oPublisher);
          break;
        case InformationTyp.RemoveGroupSubDevice:
        case InformationTyp.RemoveSubDevice:
        case InformationTyp.SubDeviceRefresh:
        case InformationTyp.SubDeviceClearChanged:
          if (oLink == null)
          {
            return ReturnCode.InformationLinkInvalid;
          }
          if (oObject != null)
          {
            return ReturnCode.InformationObjectInvalid;
          }
          AddInformation(_oInformation, oPublisher);
          break;
        case InformationTyp.SendOtherInfos:
          AddInformation(_oInformation, oPublisher);
          break;
        default:
          if (oLink == null)
          {
            return ReturnCode.InformationLinkInvalid;
          }
          if (oObject == null)
          {
            return ReturnCode.InformationObjectInvalid;
          }
          AddInformation(_oInformation, oPublisher);
          break;
      }
      return ReturnCode.OK;
    }

    /// <summary>
    /// A null publisher means broadcast. For example, with three registered publishers, each one
    /// gets the same Information instance.
    /// </summary>
    private void AddInformation(Information oInformation, Publisher oPublisher)
    {
      lock (m_oPublisherList)
      {
        if (oPublisher == null)
        {
          foreach (Publisher _oPublisher in m_oPublisherList)
          {
            _oPublisher.AddInformation(oInformation);
          }
        }
        else
        {
          oPublisher.AddInformation(oInformation);
        }
      }
    }

    /// <summary>
    /// Shared by Add, Remove and delivery, and also used as the lock object for all three.
    /// </summary>
    private List<Publisher> m_oPublisherList = new List<Publisher>();
    private InformLogFile m_oInformLogFile = new InformLogFile();
  }
} // namespace GartarioServiceLibrary.Distribution
