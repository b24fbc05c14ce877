/*
 * Declares how an object converts to and from an ISFSObject payload.
 */
using Sfs2X.Entities.Data;

namespace Evrivo
{
   public interface ISFSSerializable
   {
      ISFSObject ToSFSObject();
      void FromSFSObject( ISFSObject obj );
   }
}
