using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
  /// <summary>
  /// Read-only priority.
  /// </summary>
  [Serializable()]
  public class Priority:ReadOnlyBase<Priority>
  {
      /// <summary>
      /// Both values are set only in Fetch, so a Priority does not change after loading.
      /// </summary>
      public byte Id { get; private set; }
      public string Type { get; private set; }

    /// <summary>
    /// PriorityList calls this once per row. Being read-only, the object needs no MarkOld or rule
    /// check.
    /// </summary>
    internal static Priority GetPriority(SafeDataReader dr)
    {
      Priority priority = new Priority();
      priority.Fetch(dr);
      return priority;
    }
    #region Data Access
    private Priority()
    {
    }

    /// <summary>
    /// Loads the priority from the given SafeDataReader.
    /// </summary>
    /// <param name="dr">The SafeDataReader to use.</param>
    private void Fetch(SafeDataReader dr)
    {
        Id = dr.GetByte("Id");
        Type = dr.GetString("Type");
        var args = new DataPortalHookArgs(dr);
    }

    #endregion
  }
}
