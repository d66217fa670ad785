/*
 * Provides a log adapter for CreateDBEngine and a few shared string constants. CreateDbLogWrapper
 * implements LogWriterInterface by forwarding each message to the installer Log and ignoring open
 * and close. DBConstants groups property names, error texts and a validation sequence name.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using CreateDBEngine;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using CSI.Core;
using System.Security.Cryptography;
using Alvovio.AM.Util;
using AM.Utilities;

namespace AM.Activities
{
    /// <summary>
    /// Handed to CreateDBHelperFactory, for example in DropRAMDatabase, so the helper's output goes
    /// to the installer log instead of a file of its own.
    /// </summary>
    class CreateDbLogWrapper : LogWriterInterface
    {
        #region LogWriterInterface Members
        /// <summary>
        /// Close and Open do nothing because the wrapper owns no file; anything passed to Open is
        /// ignored.
        /// </summary>
        public void Close()
        {
        }

        public void Open(string logfile)
        {
        }

        public void LogMessage(string message)
        {
            Log.Message(message);
        }

        /// <summary>
        /// Forwards exactly like LogMessage, so both kinds of message end up in the same log.
        /// </summary>
        public void LogOnlyMessage(string message)
        {
            Log.Message(message);
        }

        public string LogFile
        {
            // Always returns this fixed placeholder, never a real path.
            get { return "*** Log File Not Set ***"; }
        }
        #endregion
    }

    /// <summary>
    /// Class for all the database related constants
    /// </summary>
    public class DBConstants
    {
        public const string CSM_ComponentPropertyName = "CSM.ComponentPropertyName";
        public const string CSM_Components_AM = "CSM.Components.AM";
        #region AM Database validation constants
        /// <summary>
        /// String constants indicating the error messages.
        /// </summary>
        public class Messages
        {
            public const string UnknownDatabaseType = "Unknown database type.";
            public const string PropertyNotFound = "Property not found.";
            public const string UnknownComponentName = "Unknown component name";
        }

        public class SequenceNames
        {
            public const string AMDatabaseValidationSequence = "CSI.Anchor.DoValidationOnDBParameters";
        }
        #endregion
    }
}
