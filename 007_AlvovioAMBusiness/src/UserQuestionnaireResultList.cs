/*
 * Plain serializable data holders for one user's questionnaire results, keyed by invitation ID,
 * each with its timing, title and a list of per-question results. A question result holds its
 * answer, its type and any linked assets, along with the delegated asset and artifact pairs to
 * store or to delete.
 */
using System.Collections.Generic;

namespace Alvovio.AM.Business
{
    using System;
    using System.Data.SqlClient;
    using System.Xml.Serialization;
    using Alvovio.Logging;

    using Csla;
    using Csla.Data;

    [Serializable]
    public class DelegatesAssetAndArtifacts
    {
        public Guid AssetId { get; set; }
        public IEnumerable<Guid> ArtifactResultIds { get; set; }
    }

    [Serializable]
    public class UserQuestionResult
    {
        public string QuestionID { get; set; }
        /// <summary>
        /// Typed as object, so the runtime type of the stored answer can vary from question to
        /// question.
        /// </summary>
        public object Answer { get; set; }
        public QuestionType Type { get; set; }
        public string Response { get; set; }
        public IEnumerable<Guid> Assets { get; set; }
        public IEnumerable<DelegatesAssetAndArtifacts> DelegatesAssetsArtifacts { get; set; }
        public IEnumerable<DelegatesAssetAndArtifacts> DelegatesAssetsArtifactsToBeDeleted { get; set; }
    }

    [Serializable]
    public class UserQuestionnaireResultData
    {
        public string InvitationID { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string Title { get; set; }

        public string TitleLang { get; set; }

        public List<UserQuestionResult> QuestionResultList { get; set; }
    }

    /// <summary>
    /// Unlike the classes above, this one is not marked serializable.
    /// </summary>
    public class QuestionResultListCriteria
    {
        public string InvitationID { get; set; }
    }
}
