/*
 * Exception for an assessment request that covers too many assets; every constructor except the
 * parameterless one logs at error level when the exception is created, so each instance writes its
 * message once.
 */
using System;

namespace Alvovio.AM.Business.AMAssetSystem
{
    [Serializable()]
    public class AMExceedMaxAssetException : Exception
    {
        public AMExceedMaxAssetException()
            : base()
        {
        }

        /// <summary>
        /// The formatted message is passed to the base and also logged.
        /// </summary>
        public AMExceedMaxAssetException(int maxAssetCount)
            : base(String.Format("Cannot create assessment for more than {0} assets. Please select less assets",
                                 maxAssetCount))
        {
            // For maxAssetCount 100 the logged Message reads "Cannot create assessment for more
            // than 100 assets. Please select less assets".
            Logger.Instance.Error(Message);
        }

        public AMExceedMaxAssetException(String message)
            : base(message)
        {
            Logger.Instance.Error(message);
        }

        public AMExceedMaxAssetException(String message, Exception inner)
            : base(message, inner)
        {
            Logger.Instance.Error(message);
            // The inner exception is logged as a second, separate entry.
            Logger.Instance.Error(inner);
        }
    }
}
