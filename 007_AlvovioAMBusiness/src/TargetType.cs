/*
 * Holds one read-only target type row, an Id and a Type name, built from a reader row by
 * GetTargetType. The private constructor and setters mean only Fetch sets the values.
 */
using System;
using System.Text;
using Csla;
using Csla.Serialization;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Represents the read only type (asset/application/os) of the system target 
    /// </summary>
    [Serializable()]
    public class TargetType : ReadOnlyBase<TargetType>
    {

        #region Business Properties

        public byte Id
        {
            get; 
            private set;
        }

        public string Type
        {
            get; 
            private set;
        }
 
        #endregion

        #region Factory Methods
        internal static TargetType GetTargetType(SafeDataReader dr)
        {
            TargetType targetType = new TargetType();
            targetType.Fetch(dr);
            return targetType;
        }
        #endregion

        #region Constructors
        private  TargetType()
        {
        }
        #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            // GetByte requires the Id column to hold a single-byte value such as SQL tinyint.
            Id = dr.GetByte("Id");
            Type = dr.GetString("Type");
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
