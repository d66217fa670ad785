/*
 * Base class for CSLA business objects whose property read and write authorization checks always
 * return true, whatever the property.
 */
using Csla;
using Csla.Core;

namespace Alvovio.AM.Business
{
  [System.Serializable]
  public abstract class AMBusinessBase<T> : Csla.BusinessBase<T> where T : Csla.BusinessBase<T>
  {
    public override bool CanReadProperty(IPropertyInfo property)
    {
      return true;
    }

    public override bool CanWriteProperty(IPropertyInfo property)
    {
      return true;
    }
  }
}
