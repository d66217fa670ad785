/*
 * Extends StepList with a loader for the steps of one instruction and with a copy that rebuilds
 * the steps under new Ids. GetStepListForInstructionId reaches DataPortal_Fetch(Guid), which
 * passes the procedure's rows to LoadCollection in StepList.cs.
 */
#pragma warning disable 1591
// ReSharper disable once CheckNamespace
namespace Alvovio.AM.Business
{
    using System;
    using System.Collections.Generic;
    using Csla;

    [Serializable()]
    public partial class StepList : BusinessListBase<StepList, Step>
    {
        #region Factory Methods

        public static StepList GetStepListForInstructionId(Guid instructionId)
        {
            return DataPortal.Fetch<StepList>(instructionId);
        }

        #endregion // Factory Methods

        /// <summary>
        /// Copies in list order and maps each old step Id to its new Id. A parent is rewritten only
        /// if it was copied earlier. For example, A then B (parent A) gives B' under A', but if B
        /// comes before A, B' keeps A's old Id. Dictionary.Add throws if two steps share an Id.
        /// </summary>
        public StepList Copy(Guid? instructionId = null)
        {
            var list = StepList.NewStepList();
            Dictionary<Guid?, Guid?> map = new Dictionary<Guid?, Guid?>();
            foreach (var item in this)
            {
                var newStep = list.AddNew();
                map.Add(item.Id, newStep.Id);
                newStep.ParentStepId = item.ParentStepId;
                if (item.ParentStepId.HasValue && map.ContainsKey(item.ParentStepId))
                {
                    newStep.ParentStepId = map[item.ParentStepId];
                }
                // When instructionId is given, every copy is moved to that instruction; otherwise
                // each copy keeps its source's InstructionId.
                newStep.InstructionId = instructionId.HasValue ? instructionId.Value : item.InstructionId;
                newStep.Description = item.Description;
                newStep.DescriptionLang = item.DescriptionLang;
                newStep.IsDone = item.IsDone;
                newStep.IsRequired = item.IsRequired;
                // Both dates get the copy time as a string in the current culture's format, not
                // the source's dates.
                newStep.CreatedDate = DateTime.UtcNow.ToString();
                newStep.ModifiedDate = DateTime.UtcNow.ToString();
                newStep.ReferenceList = item.ReferenceList.Copy(newStep.Id.ToString());
            }
            return list;
        }

        protected void DataPortal_Fetch(Guid instructionId)
        {
            using (SqlConnectionManager connectionMgnr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetStepListForInstructionId", connectionMgnr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InstructionId", instructionId).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
    }
}
#pragma warning restore 1591
