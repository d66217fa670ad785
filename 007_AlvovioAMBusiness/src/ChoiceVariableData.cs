/*
 * Holds five string fields describing a variable: its type, data type, description, value and
 * default value. GetChoiceVariableData builds an instance from the reader's current row. Fetch
 * loads each column with LoadProperty, turning a database null into an empty string. After a fetch
 * none of the five properties is null, so callers can use them without null checks. Values set
 * later through the public setters go through SetProperty and mark the object changed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Xsl;

using System.Xml.Serialization;

namespace Alvovio.AM.Business
{
	[Serializable()]
	public class ChoiceVariableData : BusinessBase<ChoiceVariableData>
	{
		#region Business Methods
		// Type of the 'VariableType'
        
        public static readonly PropertyInfo<string> TypeProperty = RegisterProperty<string>(p => p.Type, "Type");
        
        public string Type
        {
            get { return GetProperty(TypeProperty); }
            set { SetProperty(TypeProperty, value); }
        }

		// Type of the 'VariableDataType'
        
        public static readonly PropertyInfo<string> DataTypeProperty = RegisterProperty<string>(p => p.DataType, "Data Type");
        
        public string DataType
        {
            get { return GetProperty(DataTypeProperty); }
            set { SetProperty(DataTypeProperty, value); }
        }

		// Type of the 'Description'
        
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, "Description");
        
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

		// Type of the 'Value'
        
        public static readonly PropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, "Value");
        
        public string Value
        {
            get { return GetProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

		// Type of the 'DefaultValue'
        
        public static readonly PropertyInfo<string> DefaultValueProperty = RegisterProperty<string>(p => p.DefaultValue, "DefaultValue");
        
        public string DefaultValue
        {
            get { return GetProperty(DefaultValueProperty); }
            set { SetProperty(DefaultValueProperty, value); }
        }

		#endregion

		#region Factory Methods

        /// <summary>
        /// Reads only the current row; advancing the reader is left to the caller.
        /// </summary>
        internal static ChoiceVariableData GetChoiceVariableData(SafeDataReader dr)
        {
            var obj = new ChoiceVariableData();
            obj.Fetch(dr);
            return obj;
        }
		#endregion
        
		#region Private Methods

		private void Fetch(SafeDataReader dr)
		{
            // Each column is checked for null first, so a missing value becomes "" rather than
            // null.
            LoadProperty<string>(TypeProperty, !dr.IsDBNull("VariableType") ? dr.GetString("VariableType") : string.Empty);
            LoadProperty<string>(DataTypeProperty, !dr.IsDBNull("VariableDataType") ? dr.GetString("VariableDataType") : string.Empty);
            LoadProperty<string>(DescriptionProperty, !dr.IsDBNull("Description") ? dr.GetString("Description") : string.Empty);
            LoadProperty<string>(ValueProperty, !dr.IsDBNull("Value") ? dr.GetString("Value") : string.Empty);
            LoadProperty<string>(DefaultValueProperty, !dr.IsDBNull("DefaultValue") ? dr.GetString("DefaultValue") : string.Empty);

             var args = new DataPortalHookArgs(dr);
        }
		#endregion

	}
}
