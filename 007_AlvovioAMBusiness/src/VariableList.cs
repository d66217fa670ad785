/*
 * Holds the editable collection of Variable objects and moves it between the database and an XML
 * import. The factories go through the CSLA data portal. The parameterless fetch loads every row
 * of RAM.GetVariableList, and the Guid overload loads only the rows for one ocil id. Both fetches
 * use LoadCollection and Fetch, which turn each reader row into a child through
 * Variable.GetVariable. Import appends one new child per element under "variables" and saves the
 * whole list at the end. The name and id lookup helpers translate between type names and their
 * byte ids.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	[Serializable()]
	public class VariableList : BusinessListBase<VariableList, Variable>
	{
		#region Find Methods

		/// <summary>
		/// Removes a Variable item from the collection.
		/// </summary>
		public void Remove(string id)
		{
			// Matching uses ordinal, case-sensitive string equality. Only the first item with that
			// id is removed, and the break ends the enumeration right after the collection
			// changes.
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					Remove(item);
					break;
				}
			}
		}

		/// <summary>
		/// Determines whether a Variable item is in the collection.
		/// </summary>
		public bool Contains(string id)
		{
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether a Variable item is in the collection's DeletedList.
		/// </summary>
		public bool ContainsDeleted(string id)
		{
			// Same matching as Contains, but it searches the removed items kept in DeletedList
			// instead of the live items.
			foreach (Variable item in DeletedList)
			{
				if (item.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Creates a new collection of <see cref="VariableList" />.
		/// </summary>
		/// <returns>A reference to the created <see cref="VariableList" />.</returns>
		public static VariableList NewVariableList()
		{
			return DataPortal.Create<VariableList>();
		}

		/// <summary>
		/// Gets the collection of <see cref="VariableList" />.
		/// </summary>
		/// <returns>A reference to the fetched <see cref="VariableList" />.</returns>
		public static VariableList GetVariableList()
		{
			return DataPortal.Fetch<VariableList>();
		}

		#endregion

		#region Constructor
		
		/// <summary>
		/// Creates a new <see cref="VariableList" /> object.
		/// </summary>
		private VariableList() 
		{
			// Change notifications are off while the Allow flags are set, then restored to their
			// previous value rather than simply switched back on.
			bool oldRLCE = RaiseListChangedEvents;
	        RaiseListChangedEvents = false;
	        AllowNew = true;
	        AllowEdit = true;
	        AllowRemove = true;
			RaiseListChangedEvents = oldRLCE;
		}
		
		#endregion

		#region Data Access

		/// <summary>
		/// Loads a <see cref="VariableList" /> collection from the database.
		/// </summary>
		protected void DataPortal_Fetch()
		{
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetVariableList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
		}

		/// <summary>
		/// The reader is disposed as soon as every row has been turned into a child.
		/// </summary>
		private void LoadCollection(SqlCommand cmd)
		{
			using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
			{
				Fetch(dr);
			}
		}

		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			bool oldRLCE = RaiseListChangedEvents;
	        // Notifications are suppressed during the bulk add so listeners get no event per row.
	        // An empty result leaves the list empty.
	        RaiseListChangedEvents = false;
	        while (dr.Read())
			{
				Add(Variable.GetVariable(dr));
			}
	        RaiseListChangedEvents = oldRLCE;
		}

		/// <summary>
		/// Updates in the database all changes made to the <see cref="VariableList" />.
		/// </summary>
		protected override void DataPortal_Update()
		{
            // The caller must be an admin or power user before any child is written. Child_Update
            // then hands each child to the data portal for its insert, update or delete while this
            // connection context is open.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
		}

        public void Import(ImportParameter importData)
        {
            XElement variables = importData.XMLDocumentHelper.GetElement("variables");
            if (variables == null)
            {
                // Without a variables element, nothing is added and nothing is saved.
                return;
            }

            // Both lookup lists are fetched once per import, not once per element.
            VariableTypeList typeList    = VariableTypeList.GetVariableTypeList();
            VariableDataTypeList dataTypeList = VariableDataTypeList.GetVariableDataTypeList();

            IEnumerable<XElement> variableList = variables.Elements();
            foreach (XElement variableItem in variableList)
            {
                Variable newVariable = AddNew();
                newVariable.OcilId = importData.OcilId;
                // The element's own name is the type name. An element named "Boolean" matches a
                // type stored as "boolean", and an unknown name yields 0.
                newVariable.VariableTypeId = (byte)GetVariableType(typeList, variableItem.Name.LocalName);

                XAttribute attribute = variableItem.Attribute("id");
                if (attribute != null)
                {
                    // Id is set here before the notes and set maps below receive newVariable.Id.
                    // With no id attribute, they get whatever Id the new child already has.
                    newVariable.Id = attribute.Value;
                }

                attribute = variableItem.Attribute("revision");
                int result;
                // A missing or non-numeric revision such as "1a" leaves Revision untouched.
                if (attribute != null && int.TryParse(attribute.Value, out result))
                {
                    newVariable.Revision = result;
                }

                attribute = variableItem.Attribute("datatype");
                if (attribute != null)
                {
                    // An unknown data type name becomes 0, as with the variable type.
                    newVariable.DataTypeId = (byte)GetVariableDataType(dataTypeList, attribute.Value);
                }

                attribute = variableItem.Attribute("question_ref");
                if (attribute != null)
                {
                    newVariable.QuestionId = attribute.Value;
                }

                XElement description = importData.XMLDocumentHelper.GetElement(variableItem, "description");
                if (description != null)
                {
                    newVariable.Description = description.Value;

                    // Reads xml:lang from the XML namespace, so a plain "lang" attribute would not
                    // match.
                    attribute = description.Attribute(XNamespace.Xml + "lang");
                    if (attribute != null)
                    {
                        newVariable.DescriptionLang = attribute.Value;
                    }
                }

                XElement valueElement = importData.XMLDocumentHelper.GetElement(variableItem, "value");
                if (valueElement != null)
                {
                    newVariable.Value = valueElement.Value;
                }

                NotesList notes = NotesList.NewNotesList();
                notes.Import(importData, variableItem, newVariable.Id);

                var variableSet = VariableSetMapList.NewVariableSetMapList();
                // Each set element is stored whole as its XML text, one map per set, all keyed by
                // the variable id.
                IEnumerable<XElement> setList = importData.XMLDocumentHelper.GetElements(variableItem, "set");
                foreach (XElement set in setList)
                {
                    VariableSetMap newVariableSet = variableSet.AddNew();
                    newVariableSet.Id = newVariable.Id;
                    newVariableSet.SetElement = set.ToString();
                }

                // The set maps are saved right away for this variable, before the variables
                // themselves are saved at the end.
                variableSet.Save();

                XElement defaultValueElement = importData.XMLDocumentHelper.GetElement(variableItem, "default_value");
                if (defaultValueElement != null)
                {
                    newVariable.DefaultValue = defaultValueElement.Value;
                }
            }
            
            // One save persists every variable added in the loop. An exception here comes after
            // the set maps above were already saved.
            Save();
        }

        private int GetVariableType(VariableTypeList typeList, string name)
        {
            foreach (VariableType item in typeList)
            {
                // The comparison ignores letter case, and the first matching type wins.
                if (String.Compare(name, item.Type, true) == 0)
                {
                    return item.Id;
                }
            }

            // 0 is also the not-found result, so a missing name and a type whose id is 0 give the
            // same value.
            return 0;
        }

        public static string GetVariableTypeName(VariableTypeList typeList, byte typeId)
        {
            foreach (VariableType item in typeList)
            {
                if (typeId == item.Id)
                {
                    return item.Type;
                }
            }

            // Returns null instead of throwing when no type has the id.
            return null;
        }

        private int GetVariableDataType(VariableDataTypeList dataTypeList, string name)
        {
            foreach (VariableDataType item in dataTypeList)
            {
                if (String.Compare(name, item.Type, true) == 0)
                {
                    return item.Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reverse of the private overload, from id to name. A byte argument selects this overload
        /// and a string selects the private one.
        /// </summary>
        public static string GetVariableDataType(VariableDataTypeList dataTypeList, byte typeId)
        {
            foreach (VariableDataType item in dataTypeList)
            {
                if (typeId == item.Id)
                {
                    return item.Type;
                }
            }

            return null;
        }

        public static VariableList GetVariableList(Guid ocilId)
        {
            return DataPortal.Fetch<VariableList>(ocilId);
        }

        /// <summary>
        /// Loads only the variables of one ocil id, through the same LoadCollection and Fetch as
        /// the parameterless fetch.
        /// </summary>
        protected void DataPortal_Fetch(Guid ocilId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetVariableListOnOcilId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ocilId", ocilId).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
		#endregion
	}
}
