/*
 * Makes a deep copy of an object by writing it into a memory stream, rewinding, and reading it
 * back. Null input is returned unchanged.
 */
using System.Xml.Serialization;

using System.IO;
using System.Runtime.Serialization;

namespace GartarioWCFLibrary.HelperClass
{
  public static class ObjectClone
  {
    public static T Clone<T>(T RealObject)
    {
      if(RealObject==null)
      {
        return RealObject;
      }
      using(Stream objectStream = new MemoryStream())
      {
        // Uses the runtime type rather than T, so an instance passed as a base type clones as its
        // derived type.
        DataContractSerializer serializer = new DataContractSerializer(RealObject.GetType());
        serializer.WriteObject(objectStream, RealObject);
        objectStream.Seek(0, SeekOrigin.Begin);
        return (T)serializer.ReadObject(objectStream);
      }
    }
  }
}
