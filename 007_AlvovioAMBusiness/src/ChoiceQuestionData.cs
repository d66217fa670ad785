/*
 * Holds a choice id and its display text, built from one reader row. When the row carries a
 * VariableId, each "VARIABLE" token in the text is replaced by the row's Value. If Value is null,
 * DefaultValue is used, and if that is null too, an empty string.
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
	public class ChoiceQuestionData : BusinessBase<ChoiceQuestionData>
	{
		#region Business Methods
		// Type of the 'ChoiceId'
        
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Choice Id");
        
        public string Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

		// Type of the 'ChoiceText'
        
        public static readonly PropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text, "Choice Text");
        
        public string Text
        {
            get { return GetProperty(TextProperty); }
            set { SetProperty(TextProperty, value); }
        }

		#endregion

		#region Factory Methods

        public ChoiceQuestionData() { }
        /// <summary>
        /// Goes through SetProperty, so the object is marked changed, unlike Fetch, which uses
        /// LoadProperty.
        /// </summary>
        public ChoiceQuestionData(string id, string text) { Id = id; Text = text; }

        /// <summary>
        /// Builds a choice from the reader's current row; the caller positions the reader.
        /// </summary>
        internal static ChoiceQuestionData GetChoiceQuestionData(SafeDataReader dr)
        {
            var obj = new ChoiceQuestionData();
            obj.Fetch(dr);
            return obj;
        }
		#endregion

		#region Private Methods

		private void Fetch(SafeDataReader dr)
		{
            // change for RTM filter variable 
            const string VARIABLE = "VARIABLE";
            string strChoiceText = dr.GetString("ChoiceText");
            if (!dr.IsDBNull("VariableId"))
            {
                // Example: "Speed above VARIABLE" with a null Value and a DefaultValue of "50"
                // becomes "Speed above 50". Replace is case-sensitive and replaces every
                // occurrence; rows without a VariableId keep the text as stored.
                strChoiceText = strChoiceText.Replace(VARIABLE, ((!dr.IsDBNull("Value") ? dr.GetString("Value") : (!dr.IsDBNull("DefaultValue") ? dr.GetString("DefaultValue") : string.Empty))));              
            }
            LoadProperty<string>(IdProperty, dr.GetString("ChoiceId"));
            LoadProperty<string>(TextProperty, strChoiceText);
            
            		var args = new DataPortalHookArgs(dr);
        }
		#endregion

	}
}
