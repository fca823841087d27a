/*
 * Read-only holder that bundles a return code, a link and optional resource and instance names, so
 * they can be passed on as one value. The names default to empty strings.
 */
using GartarioWCFLibrary.Model;

namespace GartarioWCFLibrary.HelperClass
{
  public class TransmitToError
  {
    private ReturnCode m_oRC;
    private Link m_oLink;
    private string m_strResourceName;
    private string m_strInstanceName;

    public TransmitToError(ReturnCode oRC, Link oLink, string strResourceName="", string strInstanceName="")
    {
      m_oRC=oRC;
      m_oLink=oLink;
      m_strResourceName=strResourceName;
      m_strInstanceName=strInstanceName;
    }
    public ReturnCode oRC {get{return m_oRC;}}
    public Link oLink {get{return m_oLink;}}
    public string strResourceName {get{return m_strResourceName;}}
    public string strInstanceName {get{return m_strInstanceName;}}
  }
}
