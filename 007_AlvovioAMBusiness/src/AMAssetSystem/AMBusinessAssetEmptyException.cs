/*
 * Exception carrying an asset-to-user map; the message-and-map and message-and-inner constructors
 * write a warning to the log as soon as the exception is built, not when it is caught.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.AM.Business.AMAssetSystem
{
    [Serializable()]
    public class AMBusinessAssetEmptyException : Exception
    {
        private Dictionary<string,string> _assetToUserMap;

        public Dictionary<string,string> AssetToUserMap
        {
            get { return _assetToUserMap;}
        }
        
        /// <summary>
        /// Leaves AssetToUserMap null and logs nothing.
        /// </summary>
        public AMBusinessAssetEmptyException()
            : base()
        {
        }

        public AMBusinessAssetEmptyException(string message, Dictionary<string,string> assetToUserMap)
            : base(message)
        {
            _assetToUserMap = assetToUserMap;
            Logger.Instance.Warning(message);
        }

        public AMBusinessAssetEmptyException(string message, Exception inner)
            : base(message, inner)
        {
            // The map is not set on this path, so AssetToUserMap stays null.
            Logger.Instance.Warning(message);
            Logger.Instance.Warning(inner);
        }
    }
}
