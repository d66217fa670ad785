/*
 * Builds the paths from a question or questionnaire up through the OCIL hierarchy. Each public
 * method first maps the given GUID to its database ids with a text query. It then runs one data
 * portal fetch per id, passing an OcilNode that carries the id and the kind of node.
 * DataPortal_Fetch picks the matching stored procedure, and Fetch wraps every returned row in an
 * OcilHierarchy. The result holds one read-only OcilHierarchyList per matching id, so a GUID with
 * no rows yields an empty outer list.
 */
using System;
using System.Text;
using Csla;
using System.Collections.Generic;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Business;

namespace Zalravia.AM.Business
{
    [Serializable]
    public class OcilHierarchyList : ReadOnlyListBase<OcilHierarchyList, OcilHierarchy>
    {
        /// <summary>
        /// Determines the Full Qualified path of the given question Guid.
        /// Returns empty list for un-used question/unlinked questions.
        /// </summary>
        /// <returns></returns>
        public static List<OcilHierarchyList> GetOcilHierachyListForQuestion(Guid questionGuid)
        {
            // For example, if two Question rows carry the GUID, two ids come back and the result
            // holds two lists, each fetched with a QuestionNode.
            List<String> onlineQuestionIds = GetQuestionIDFromGuid(questionGuid);

            List<OcilHierarchyList> ocilHierarchies = new List<OcilHierarchyList>();
            foreach (string id in onlineQuestionIds)
            {
                // Each fetch opens its own connection, so n ids mean n extra round trips after the
                // id lookup.
                OcilNode node = new OcilNode(id, OcilNodeType.QuestionNode);
                OcilHierarchyList nodeHierarchy = Csla.DataPortal.Fetch<OcilHierarchyList>(node);
                ocilHierarchies.Add(nodeHierarchy);
            }

            return ocilHierarchies;
        }

        /// <summary>
        /// Determines the Full Qualified path of the given questionnaire Guid.
        /// Returns empty list for un-used questionnaire.
        /// </summary>
        /// <returns></returns>
        public static List<OcilHierarchyList> GetOcilHierachyListForQuestionnaire(Guid questionnaireGuid)
        {
            // Same flow as the question version, but the ids come from RAM.Questionnaires and each
            // node is a QuestionnaireNode.
            List<String> onlineQnrIds = GetQuestionnaireIDFromGuid(questionnaireGuid);

            List<OcilHierarchyList> ocilHierarchies = new List<OcilHierarchyList>();
            foreach (string id in onlineQnrIds)
            {
                OcilNode node = new OcilNode(id, OcilNodeType.QuestionnaireNode);
                ocilHierarchies.Add(Csla.DataPortal.Fetch<OcilHierarchyList>(node));
            }

            return ocilHierarchies;
        }

        /// <summary>
        /// Criteria object passed through the data portal to DataPortal_Fetch and marked
        /// serializable for that purpose; its id and type are fixed at construction.
        /// </summary>
        [Serializable]
        public class OcilNode
        {
            private String id;
            private OcilNodeType type;

            public String ID
            {
                get { return id; }
            }

            public OcilNodeType Type
            {
                get { return type; }
            }

            public OcilNode(String id, OcilNodeType nodeType)
            {
                this.id = id;
                this.type = nodeType;
            }
        }

        #region Constructor

        private OcilHierarchyList()
        {
            /* require use of factory */
            var saveAction = RaiseListChangedEvents;
            // List changed events are suppressed while the add, edit and remove flags are turned
            // off, and the earlier event setting is restored afterwards.
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = saveAction;
        }

        #endregion

        private static List<String> GetQuestionIDFromGuid(Guid quesitonGuid)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                String query = "SELECT q.Id ID FROM RAM.Question q WHERE q.QuestionGuid = @QuestionGuid";


                using (SqlCommand cmd = SQLHelper.GetCommand(query, ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    // The GUID is bound in its string form through a parameter rather than
                    // concatenated into the query text.
                    cmd.Parameters.AddWithValue("@QuestionGuid", quesitonGuid.ToString());
                    return ReadIds(cmd);
                }
            }
        }
        private static List<String> GetQuestionnaireIDFromGuid(Guid quesitonniareGuid)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                String query = "SELECT qnr.QuestionnaireId ID FROM RAM.Questionnaires qnr WHERE qnr.QuestionnaireGUID = @QuestionnaireGuid";


                using (SqlCommand cmd = SQLHelper.GetCommand(query, ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@QuestionnaireGuid", quesitonniareGuid.ToString());
                    return ReadIds(cmd);
                }
            }
        }

        private static List<String> ReadIds(SqlCommand cmd)
        {
            List<String> list = new List<string>();

            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                while (dr.Read())
                {
                    // A NULL ID is returned as an empty string instead of being skipped, so it
                    // still produces a fetch in the caller.
                    String id = (!dr.IsDBNull("ID")) ? dr.GetString("ID") : String.Empty;
                    list.Add(id);
                }
            }
            return list;
        }

        #region Data Access

        /// <summary>
        /// Load a collection of ReadOnly OcilHierarchy Objects for the given node
        /// </summary>
        /// <param name="ocilNode">Ocil node whose hierarchy is needed</param>
        protected void DataPortal_Fetch(OcilNode ocilNode)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The command is created without a connection, so the open connection from the
                // manager is attached before the procedure is configured and executed.
                using (var cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = ctx.Connection;

                    // store stored procedure name, add params
                    GetSearchCommand(cmd, ocilNode);
                    new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }

        private void GetSearchCommand(SqlCommand cmd, OcilNode ocilNode)
        {
            // Question nodes run GetHierarchyForQuestion with @QuestionID, and questionnaire nodes
            // run GetHierarchyForQuestionnaire with @QuestionnaireID; both set the stored
            // procedure command type and pass the node's ID.
            switch (ocilNode.Type)
            {
                case OcilNodeType.QuestionNode:
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.CommandText = "[RAM].[GetHierarchyForQuestion]";
                        cmd.Parameters.Add(new SqlParameter("@QuestionID", ocilNode.ID));
                        break;
                    }
                case OcilNodeType.QuestionnaireNode:
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.CommandText = "[RAM].[GetHierarchyForQuestionnaire]";
                        cmd.Parameters.Add(new SqlParameter("@QuestionnaireID", ocilNode.ID));
                        break;
                    }
            }
        }

        /// <summary>
        /// Loads a SafeDataReader with the contents of a SqlCommand.
        /// </summary>
        /// <param name="cmd"></param>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is disposed once all rows are copied, before DataPortal_Fetch disposes
            // the command and the connection.
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Created children for each row.
        /// </summary>
        /// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
        {
            // The list is read-only after loading, so IsReadOnly is lifted only while rows are
            // added and is set back to true afterwards; events are off during loading and the
            // saved setting is restored at the end.
            var saveAction = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            while (dr.Read())
            {
                Add(OcilHierarchy.GetOcilHierarchy(dr));
            }
            IsReadOnly = true;
            RaiseListChangedEvents = saveAction;
        }

        #endregion
    }
}
