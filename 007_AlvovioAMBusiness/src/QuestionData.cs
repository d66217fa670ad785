using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// A QustionData object that represents the information of a Questin
    /// with its Id, Text, Type and the QuestionInstructions that have to show along with
    /// the question.
    /// </summary>

    [Serializable]
    public class QuestionData : BusinessBase<QuestionData>
    {
        public static readonly PropertyInfo<string> QuestionIdProperty = RegisterProperty<string>(p => p.QuestionId, "Question Id");
        public static readonly PropertyInfo<string> InstructionTitleProperty = RegisterProperty<string>(p => p.InstructionTitle, "Instruction Text");
        public static readonly PropertyInfo<Guid> InstructionIdProperty = RegisterProperty<Guid>(p => p.InstructionId, "Instruction Id");       
        public static readonly PropertyInfo<string> HTMLTextProperty = RegisterProperty<string>(p => p.HTMLText, "HTML Text");
        public static readonly PropertyInfo<byte> TypeProperty = RegisterProperty<byte>(p => p.Type, "Type");
        public static readonly PropertyInfo<string> QuestionnaireIdProperty = RegisterProperty<string>(p => p.QuestionnaireId, "Questionnaire Id");

        private List<ChoiceQuestionData> _choiceList = new List<ChoiceQuestionData>();
        private List<string> _noteList = new List<string>();

        /// <summary>
        /// Gets the Id of the Question.
        /// </summary>
        public string QuestionId
        {
            get { return GetProperty<string>(QuestionIdProperty); }
            set { SetProperty<string>(QuestionIdProperty, value);}
        }

        /// <summary>
        /// Not filled by Fetch; it stays null unless a caller sets it.
        /// </summary>
        public List<string> QuestionTextList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Instruction title
        /// </summary>
        public string InstructionTitle
        {
            get { return GetProperty<string>(InstructionTitleProperty); }
            set { SetProperty<string>(InstructionTitleProperty, value); }
        }

        public Guid InstructionId
        {
            get { return GetProperty<Guid>(InstructionIdProperty); }
            set { SetProperty<Guid>(InstructionIdProperty, value); }
        }

         /// <summary>
        /// Gets the HTML Text of the Question.
        /// </summary>
        public string HTMLText
        {
            get { return GetProperty<string>(HTMLTextProperty); }
            set { SetProperty<string>(HTMLTextProperty, value); }
        }

        /// <summary>
        /// Gets the Type of the Question.
        /// </summary>
        public QuestionType Type
        {
            get { return (QuestionType)GetProperty<byte>(TypeProperty); }
            set { SetProperty<byte>(TypeProperty, (byte)value); }
        }

        /// <summary>
        /// Gets the Id of the Questionnaire to which the Question belongs.
        /// </summary>
        public string QuestionnaireId
        {
             get { return GetProperty<string>(QuestionnaireIdProperty); }
             set { SetProperty<string>(QuestionnaireIdProperty, value); }
        }

        /// <summary>
        /// Not filled by Fetch; it stays null unless a caller sets it.
        /// </summary>
        public string Answer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the default value when available
        /// </summary>
        public string DefaultValueId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the choices available when the Question is a ChoiceQuestion or a BooleanQuestion
        /// </summary>
        public List<ChoiceQuestionData> ChoiceList
        {
            get { return _choiceList; }
        }

        /// <summary>
        /// Gets the "Instruction Information" linked with the Question.
        /// </summary>
        public List<QuestionInstruction> InstructionData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the list of notes associated with the question
        /// </summary>
        public List<string> NoteList
        {
            get { return _noteList; }
        }

        /// <summary>
        /// Gets the DelegateResponseID.
        /// </summary>
        public IList<DelegateResponseData> DelegateResponseList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of Delegates Docs attached.
        /// </summary>
        public int NoOfDelegatesDocsAttached
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of Delegates URLs selected.
        /// </summary>
        public int NoOfDelegatesUrlsSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Generates Question data object from a DataReader object
        /// </summary>
        /// <param name="dr">DataReader object containing information of the question</param>
        /// <returns>Generated Question Data object</returns>
        internal static QuestionData GetQuestionData(SafeDataReader dr)
        {
            // Steps run in CSLA order: mark as child, load, mark old so it is not seen as new,
            // then check rules on the loaded values.
            QuestionData retObj = new QuestionData();
            retObj.MarkAsChild();
            retObj.Fetch(dr);
            retObj.MarkOld();
            retObj.BusinessRules.CheckRules();
            return retObj;
        }


        /// <summary>
        /// Populate the fields of Question Data object from the DataReader object passed as parameter
        /// </summary>
        /// <param name="dr">DataReader object containing information on the question</param>
        private void Fetch(SafeDataReader dr)
        {
            // A row with a null QuestionId leaves every property at its default, and the choices
            // empty.
            if(!dr.IsDBNull("QuestionId"))
            {
                LoadProperty(QuestionIdProperty, dr.GetString("QuestionId"));
                LoadProperty(InstructionTitleProperty,(!dr.IsDBNull("InstructionTitle") ? dr.GetString("InstructionTitle") : null));
                LoadProperty(InstructionIdProperty, !dr.IsDBNull("InstructionId") ? dr.GetGuid("InstructionId") : Guid.Empty);
                LoadProperty(TypeProperty, dr.GetByte("TypeId"));
                // Unlike the other columns, HTMLText is read with no null check.
                LoadProperty(HTMLTextProperty,dr.GetString("HTMLText"));
            
                switch (Type)
                {
                    case QuestionType.Boolean:
                        {
                            // A null ModelId is treated as yes/no. A model that is neither yes/no
                            // nor true/false adds no choices.
                            Model modelId = (Model)(dr.IsDBNull("ModelId") ? (int)Model.MODEL_YES_NO : dr.GetByte("ModelId"));
                            switch (modelId)
                            {
                                case Model.MODEL_TRUE_FALSE:
                                    // The choice ids are the bool strings "True" and "False", so
                                    // they match the DefaultValueId string made from
                                    // BooleanDefaultAnswer.
                                    ChoiceList.Add(new ChoiceQuestionData(true.ToString() , "True"));
                                    ChoiceList.Add(new ChoiceQuestionData(false.ToString(), "False"));
                                    break;

                                case Model.MODEL_YES_NO:
                                    ChoiceList.Add(new ChoiceQuestionData(true.ToString(), "Yes"));
                                    ChoiceList.Add(new ChoiceQuestionData(false.ToString(), "No"));
                                    break;
                            }
                            DefaultValueId = dr.IsDBNull("BooleanDefaultAnswer") ? null : dr.GetBoolean("BooleanDefaultAnswer").ToString();
                        }
                        break;
                    case QuestionType.Choice:
                        DefaultValueId = dr.IsDBNull("ChoiceDefaultAnswer") ? null : dr.GetString("ChoiceDefaultAnswer");
                        break;
                    case QuestionType.Numeric:
                        // Example: a stored 12.50 becomes "12.50", because decimal.ToString keeps
                        // the scale and uses the current culture.
                        DefaultValueId = dr.IsDBNull("NumericDefaultAnswer") ? null : ((decimal?)dr.GetValue("NumericDefaultAnswer")).ToString();
                        break;
                    case QuestionType.String:
                        DefaultValueId = dr.IsDBNull("StringDefaultAnswer") ? null : dr.GetString("StringDefaultAnswer");
                        break;
                }

                LoadProperty(QuestionnaireIdProperty, !dr.IsDBNull("QuestionnaireId") ? dr.GetString("QuestionnaireId") : null);
            }
            // The hook args object is created but never used.
            new DataPortalHookArgs(dr);
        }

    }

   

    
}
