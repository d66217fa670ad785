/*
 * Gives the content activities typed access to their strings. Each property reads its key through
 * one ResourceManager that is created on first use.
 */
namespace AM.Content.Activities
{
    /// <summary>
    /// The content activities' texts, from the embedded AM.Content.Activities.Resources.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created once and reused. A key the embedded resources lack makes GetString
                // return null.
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AM.Content.Activities.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Each property does a lookup on every read, under the UI culture that is current at that
        /// time.
        /// </summary>
        internal static string COMPLETE
        {
            get { return ResourceManager.GetString("COMPLETE"); }
        }

        /// <summary>{0}: the error.</summary>
        internal static string ExecuteSQLScriptActivity_Exception
        {
            get { return ResourceManager.GetString("ExecuteSQLScriptActivity_Exception"); }
        }

        /// <summary>{0}: the SQL script entry; {1}: the error.</summary>
        internal static string ExecuteSQLScriptActivity_DeserializeException
        {
            get { return ResourceManager.GetString("ExecuteSQLScriptActivity_DeserializeException"); }
        }
    }
}
