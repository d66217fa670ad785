/*
 * Holds one questionnaire view row whose values all have private setters and are filled once by
 * Fetch, through GetVwOcilQuestionnaire. Most values are plain auto-properties, while the two
 * dates are registered SmartDate properties exposed as strings. Nothing in the class writes back
 * to the database.
 */
using System;
using System.Text;
using Csla;
using Csla.Serialization;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class VwOcilQuestionnaire : BusinessBase<VwOcilQuestionnaire>
    {

        public string QuestionnaireId { get; private set; }

        public Guid Id { get; private set; }

        public bool? ChildOnly { get; private set; }

        public string Description { get; private set; }

        public string Notes { get; private set; }

        public byte? ActionsOperationId { get; private set; }

        public bool? ActionsNegate { get; private set; }

        public string TitleLang { get; private set; }

        public string DescriptionLang { get; private set; }

        /// <summary>
        /// The date is stored as a SmartDate so that a NULL column becomes an empty date. The
        /// string getter converts it with GetPropertyConvert, and since the property has no setter,
        /// LoadProperty in Fetch is the only way a value gets in.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date", new SmartDate());
        public string CreatedDate
        {
            get
            {
                return GetPropertyConvert<SmartDate, string>(CreatedDateProperty);
            }
        }

        public string CreatedBy { get; private set; }

        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date", new SmartDate());
        public string ModifiedDate
        {
            get
            {
                return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty);
            }
        }

        public string ModifiedBy { get; private set; }

        public string QuestionnaireName { get; private set; }

        /// <summary>
        /// Follows the same sequence as the other child factories: mark as child, load without rule
        /// checks, MarkOld so the object counts as existing and unchanged, then run the rules once
        /// on the loaded values.
        /// </summary>
        internal static VwOcilQuestionnaire GetVwOcilQuestionnaire(SafeDataReader dr)
        {
            VwOcilQuestionnaire vwocilquestionnaire = new VwOcilQuestionnaire();
            vwocilquestionnaire.MarkAsChild();
            vwocilquestionnaire.Fetch(dr);
            vwocilquestionnaire.MarkOld();
            vwocilquestionnaire.BusinessRules.CheckRules();
            return vwocilquestionnaire;
        }

        private VwOcilQuestionnaire()
        {
        }

        private void Fetch(SafeDataReader dr)
        {
            QuestionnaireId = dr.GetString("QuestionnaireId");
            Id = dr.GetGuid("Id");
            // These nullable columns are read through GetValue and cast straight to a nullable
            // type, unlike the string columns, which use IsDBNull checks.
            ChildOnly = (bool?)dr.GetValue("ChildOnly");
            Description = !dr.IsDBNull("Description") ? dr.GetString("Description") : null;
            Notes = !dr.IsDBNull("Notes") ? dr.GetString("Notes") : null;
            ActionsOperationId = (byte?)dr.GetValue("ActionsOperationId");
            ActionsNegate = (bool?)dr.GetValue("ActionsNegate");
            TitleLang = !dr.IsDBNull("TitleLang") ? dr.GetString("TitleLang") : null;
            DescriptionLang = !dr.IsDBNull("DescriptionLang") ? dr.GetString("DescriptionLang") : null;
            LoadProperty(CreatedDateProperty, !dr.IsDBNull("CreatedDate") ? dr.GetSmartDate("CreatedDate", true) : new SmartDate());
            CreatedBy = !dr.IsDBNull("CreatedBy") ? dr.GetString("CreatedBy") : null;
            LoadProperty(ModifiedDateProperty, !dr.IsDBNull("ModifiedDate") ? dr.GetSmartDate("ModifiedDate", true) : new SmartDate());
            ModifiedBy = !dr.IsDBNull("ModifiedBy") ? dr.GetString("ModifiedBy") : null;
            // QuestionnaireId and QuestionnaireName are read without a null check, so
            // SafeDataReader's empty-string handling applies to them.
            QuestionnaireName = dr.GetString("QuestionnaireName");
            var args = new DataPortalHookArgs(dr);
        }
    }
}
