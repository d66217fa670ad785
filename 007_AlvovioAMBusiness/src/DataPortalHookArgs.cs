using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// What a data portal hook (the partial OnXxx methods) is given: the command about to run or
    /// the reader just read, and the criteria of the call.
    /// </summary>
    public class DataPortalHookArgs
    {
        public DataPortalHookArgs()
        {
        }

        public DataPortalHookArgs(object commandOrReader)
        {
            CommandOrReader = commandOrReader;
        }

        public DataPortalHookArgs(object commandOrReader, object criteria)
        {
            CommandOrReader = commandOrReader;
            Criteria = criteria;
        }

        public object CommandOrReader { get; private set; }

        public object Criteria { get; private set; }
    }
}
