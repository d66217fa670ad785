using System;

namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <summary>
    /// Raised when an assessment would cover more assets than allowed; every constructor except the
    /// parameterless one writes its message to the error log as it is built.
    /// </summary>
    [Serializable()]
    public class AMExceedMaxAssetException : Exception
    {
        public AMExceedMaxAssetException()
            : base()
        {
        }

        /// <summary>
        /// The formatted message is only logged; it is not passed to the base, so Message stays the
        /// framework default.
        /// </summary>
        public AMExceedMaxAssetException(int maxAssetCount)
        {
            String message = String.Format("Cannot create assessment for more than {0} assets. Please select less assets",
                                           maxAssetCount);
            Logger.Instance.Error(message);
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
            Logger.Instance.Error(inner);
        }
    }
}
