/*
 * Holds one delegate's response to a question as a CSLA child object loaded from one data reader
 * row. The factory marks the object as a child, fills it in Fetch, marks it old and checks
 * business rules. Registered properties carry the delegate identity, question type, invitation and
 * attachment counts. Answer and Comments are plain properties, and Fetch fills Answer with the
 * response rendered as text according to the question type.
 */
using Csla;
using Csla.Data;
using System;
using System.Data.SqlClient;
using System.Text;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class DelegateResponseData : BusinessBase<DelegateResponseData>
    {
        public static readonly Csla.PropertyInfo<string> DelegateNameProperty = RegisterProperty<string>(p => p.DelegateName, "Delegate Name");
        public static readonly Csla.PropertyInfo<Guid> DelegateGuidProperty = RegisterProperty<Guid>(p => p.DelegateGuid, "Delegate Guid");
        /// <summary>
        /// TypeId is stored as the QuestionType enum, while Fetch reads it from the reader as a
        /// byte.
        /// </summary>
        public static readonly Csla.PropertyInfo<QuestionType> TypeIdProperty = RegisterProperty<QuestionType>(p => p.TypeId, "Type Id");
        public static readonly Csla.PropertyInfo<Guid> DelegateInvitationIdProperty = RegisterProperty<Guid>(p => p.DelegateInvitationId, "Delegate Invitation Id");
        public static readonly Csla.PropertyInfo<int> AssetArtifactCountProperty = RegisterProperty<int>(p => p.AssetArtifactCount, "Asset Artifact Count");
        public static readonly Csla.PropertyInfo<int> SupportingDocumentCountProperty = RegisterProperty<int>(p => p.SupportingDocumentCount, "Supporting Document Count");
        public static readonly Csla.PropertyInfo<int> SupportingUrlCountProperty = RegisterProperty<int>(p => p.SupportingUrlCount, "Supporting Url Count");
        public static readonly Csla.PropertyInfo<int> AttachedSupDocCntProperty = RegisterProperty<int>(p => p.AttachedSupDocCnt, "Attached Sup Doc Count");
        public static readonly Csla.PropertyInfo<int> AttachedSupUrlCntProperty = RegisterProperty<int>(p => p.AttachedSupUrlCnt, "Attached Sup Url Cnt");

        //Model yes no
        private const string MODEL_YES_NO = "MODEL_YES_NO";

        //Model true false
        private const string MODEL_TRUE_FALSE = "MODEL_TRUE_FALSE";

        public string DelegateName
        {
            get { return this.GetProperty(DelegateNameProperty); }
            set { this.SetProperty(DelegateNameProperty, value); }
        }

        public Guid DelegateGuid
        {
            get { return this.GetProperty(DelegateGuidProperty); }
            set { this.SetProperty(DelegateGuidProperty, value); }
        }

        /// <summary>
        /// These plain auto-properties sit outside the CSLA field manager. Setting them does not go
        /// through SetProperty, so it runs no rules and does not mark the object dirty.
        /// </summary>
        public String Answer { get; set; }

        public String Comments { get; set; }

        public QuestionType TypeId
        {
            get { return this.GetProperty(TypeIdProperty); }
            set { this.SetProperty(TypeIdProperty, value); }
        }

        public Guid DelegateInvitationId
        {
            get { return this.GetProperty(DelegateInvitationIdProperty); }
            set { this.SetProperty(DelegateInvitationIdProperty, value); }
        }

        public int AssetArtifactCount
        {
            get { return this.GetProperty(AssetArtifactCountProperty); }
            set { this.SetProperty(AssetArtifactCountProperty, value); }
        }

        public int SupportingDocumentCount
        {
            get { return this.GetProperty(SupportingDocumentCountProperty); }
            set { this.SetProperty(SupportingDocumentCountProperty, value); }
        }

        public int SupportingUrlCount
        {
            get { return this.GetProperty(SupportingUrlCountProperty); }
            set { this.SetProperty(SupportingUrlCountProperty, value); }
        }

        public int AttachedSupDocCnt
        {
            get { return this.GetProperty(AttachedSupDocCntProperty); }
            set { this.SetProperty(AttachedSupDocCntProperty, value); }
        }

        public int AttachedSupUrlCnt
        {
            get { return this.GetProperty(AttachedSupUrlCntProperty); }
            set { this.SetProperty(AttachedSupUrlCntProperty, value); }
        }

        private DelegateResponseData() { }

        internal static DelegateResponseData GetDelegateResponseData(SafeDataReader dr)
        {
            // MarkAsChild comes before loading, and MarkOld after it flags the loaded values as
            // existing rather than new. Rules are checked last so that they see the loaded values.
            var result = new DelegateResponseData();
            result.MarkAsChild();
            result.Fetch(dr);
            result.MarkOld();
            result.BusinessRules.CheckRules();
            return result;
        }

        private void Fetch(SafeDataReader dr)
        {
            // A row with a null QuestionId leaves every registered property at its default and
            // Answer and Comments null.
            if (!dr.IsDBNull("QuestionId"))
            {
                this.LoadProperty(DelegateNameProperty, dr.GetString("UserName"));
                this.LoadProperty(DelegateGuidProperty, dr.GetGuid("UserGUID"));
                this.LoadProperty(TypeIdProperty, dr.GetByte("TypeId"));
                this.LoadProperty(DelegateInvitationIdProperty, dr.GetGuid("InvitationId"));
                // Reader column names differ from property names. URLCount and AttachmentCount
                // feed the supporting URL and document counts, and UrlAttachedCount and
                // DocAttachedCount feed the attached counts.
                this.LoadProperty(AssetArtifactCountProperty, dr.GetInt32("AssetArtifactCount"));
                this.LoadProperty(SupportingUrlCountProperty, dr.GetInt32("URLCount"));
                this.LoadProperty(SupportingDocumentCountProperty, dr.GetInt32("AttachmentCount"));
                this.LoadProperty(AttachedSupUrlCntProperty, dr.GetInt32("UrlAttachedCount"));
                this.LoadProperty(AttachedSupDocCntProperty, dr.GetInt32("DocAttachedCount"));

                // Answer is reset before the type switch, so any question type the switch does not
                // handle ends with a null answer.
                this.Answer = null;
                this.Comments = !dr.IsDBNull("TextArtifactValue") ? dr.GetString("TextArtifactValue") : null;

                switch (this.TypeId)
                {
                    case QuestionType.Boolean:
                        // A null BooleanModel is treated as the yes/no model. bool.ToString gives
                        // "True" or "False", which is lowercased and mapped to Yes/No or
                        // True/False, and any other model string keeps the ToString text. For
                        // example, BooleanAnswer true with no model gives "Yes", and false with
                        // MODEL_TRUE_FALSE gives "False".
                        var booleanAnswerModel = !dr.IsDBNull("BooleanModel") ? dr.GetString("BooleanModel") : DelegateResponseData.MODEL_YES_NO;
                        this.Answer = !dr.IsDBNull("BooleanAnswer") ? dr.GetBoolean("BooleanAnswer").ToString() : null;
                        if (booleanAnswerModel == (DelegateResponseData.MODEL_YES_NO) && this.Answer != null)
                        {   //if Model is Yes/No then make it Yes in case value is true else make it No
                            this.Answer = string.Equals(this.Answer.ToLower(), "true") ? "Yes" : "No";
                        }
                        else if (booleanAnswerModel == (DelegateResponseData.MODEL_TRUE_FALSE) && this.Answer != null)
                        {   //if Model is True/False then make it True in case value is true else make it False                            
                            this.Answer = string.Equals(this.Answer.ToLower(), "true") ? "True" : "False";
                        }

                        break;

                    case QuestionType.Choice:
                        this.Answer = !dr.IsDBNull("ChoiceAnswer") ? dr.GetString("ChoiceAnswer") : null;
                        break;

                    case QuestionType.Numeric:
                        // GetValue followed by ToString accepts whatever numeric type the reader
                        // returns and formats it with the current culture.
                        this.Answer = !dr.IsDBNull("NumericAnswer") ? dr.GetValue("NumericAnswer").ToString() : null;
                        break;

                    case QuestionType.String:
                        this.Answer = !dr.IsDBNull("StringAnswer") ? dr.GetString("StringAnswer") : null;
                        break;

                    default:
                        break;
                }
            }

            var args = new DataPortalHookArgs(dr);
        }
    }
}
