/*
 * Adds questionnaire-to-parent links to a caller-supplied map list, using the comma-separated
 * parent hierarchy carried by each invitation questionnaire entry. Parse first collects every
 * distinct parent id across all entries and loads their info in one call. It then walks each
 * hierarchy, linking the entry's questionnaire to its first parent and each parent to the next,
 * and skips any pair already in the list. The supplied list is changed in place, so the caller
 * sees the new entries once Parse returns.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.AM.Business
{
    public class ParentHierarchyParser
    {
        #region Private Variables

        /// <summary>
        /// Shared with the caller: Parse appends to this same list, and the entries already in it
        /// suppress duplicates.
        /// </summary>
        private List<QuestionnaireTestActionGroupMap> questionnaireTestActionGroupMapList;

        /// <summary>
        /// Stays null until GetQuestionnaireInfoList finds at least one parent id; while it is
        /// null, every added map gets an empty name.
        /// </summary>
        private QuestionnaireInfoList questionnaireInfoList;

        private InvitationQuestionnaireMapList invitationQuestionnaireMapList;

        #endregion Private Variables

        #region Constructor

        public ParentHierarchyParser(
            List<QuestionnaireTestActionGroupMap> qnrTestActionGrpMap,
            InvitationQuestionnaireMapList invitationQnrMapList)
        {
            questionnaireTestActionGroupMapList = qnrTestActionGrpMap;
            invitationQuestionnaireMapList = invitationQnrMapList;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Method to Parse questionnaire parent Hierarchy and build the QuestionnaireTestActionGroupMap collection
        /// </summary>
        public void Parse()
        {
            // Must run before the loop so that the name lookup is filled. It checks only the
            // invitation list, so the lookup is loaded even when the map list is null.
            GetQuestionnaireInfoList();
            if(null == invitationQuestionnaireMapList || null == questionnaireTestActionGroupMapList)
            {
                return;
            }

            foreach(InvitationQuestionnaireMap invitationQnrMap in invitationQuestionnaireMapList)
            {
                if(!string.IsNullOrEmpty(invitationQnrMap.QuestionnaireParentHierarchy))
                {
                    string childQuestionnaireId = invitationQnrMap.QuestionnaireId;
                    // Example: QuestionnaireId Q with hierarchy "P1,P2" adds (parent P1, child Q),
                    // then (parent P2, child P1). Empty segments such as those from ",," are
                    // dropped, but spaces are not trimmed.
                    foreach(string parentQuestionnaireId in invitationQnrMap.QuestionnaireParentHierarchy.Split(new[] {','}, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The pair test uses case-sensitive string equality and also sees maps
                        // added earlier in this same loop, so a chain shared by several
                        // invitations is linked only once.
                        if(!questionnaireTestActionGroupMapList.Exists(questionnaireTestActionGroupMap => questionnaireTestActionGroupMap.ParentQuestionnaireId.Equals(parentQuestionnaireId) && questionnaireTestActionGroupMap.TestActionId.Equals(childQuestionnaireId)))
                        {
                            QuestionnaireTestActionGroupMap map = new QuestionnaireTestActionGroupMap();
                            map.IsQuestionnaire = true;
                            map.ParentQuestionnaireId = parentQuestionnaireId;
                            map.TestActionId = childQuestionnaireId;
                            map.QuestionnaireName = GetQuestionnaireName(parentQuestionnaireId);
                            questionnaireTestActionGroupMapList.Add(map);
                        }
                        // Runs whether or not a map was added, so the chain continues past a pair
                        // that already existed.
                        childQuestionnaireId = parentQuestionnaireId;
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Get the QuestionnaireInfoList list for unique questionnaire id expected.
        /// </summary>
        private void GetQuestionnaireInfoList()
        {
            if(null == invitationQuestionnaireMapList)
            {
                return;
            }

            List<string> uniqueQuestionnaireIdCollection = new List<string>();

            foreach(InvitationQuestionnaireMap invitationQnrMap in invitationQuestionnaireMapList)
            {
                if(!string.IsNullOrEmpty(invitationQnrMap.QuestionnaireParentHierarchy))
                {
                    // Union keeps each id only once, so an id shared by several hierarchies is
                    // requested only once.
                    uniqueQuestionnaireIdCollection = uniqueQuestionnaireIdCollection.Union(invitationQnrMap.QuestionnaireParentHierarchy.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)).ToList();
                }
            }

            if(uniqueQuestionnaireIdCollection.Count > 0)
            {
                questionnaireInfoList = QuestionnaireInfoList.GetQuestionnaireInfoList(uniqueQuestionnaireIdCollection);
            }
        }

        /// <summary>
        /// Get the parent questionnaire name for in memory parent questionnaire list.
        /// </summary>
        /// <param name="questinnaireId">questionnaire id</param>
        /// <returns>questionnaire name</returns>
        private string GetQuestionnaireName(string questinnaireId)
        {
            string questionnaireName = string.Empty;

            if(string.IsNullOrEmpty(questinnaireId) || null == questionnaireInfoList)
            {
                return questionnaireName;
            }

            foreach(QuestionnaireInfo parentQuestionnaireInfo in questionnaireInfoList)
            {
                // The first match wins; an id missing from the loaded list yields an empty string.
                if(parentQuestionnaireInfo.QuestionnaireId.Equals(questinnaireId))
                {
                    questionnaireName = parentQuestionnaireInfo.QuestionnaireName;
                    break;
                }
            }
            return questionnaireName;
        }

        #endregion Private Methods
    }
}
