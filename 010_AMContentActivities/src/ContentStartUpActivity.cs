/*
 * A startup activity whose Run reports Success; any exception raised inside its guarded block is
 * logged and turns the result into Failure.
 */
using System;
using CSI.Core;

namespace AM.Content.Activities
{
    public class ContentStartUpActivity : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;

            try
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            return result;
        }
    }
}
