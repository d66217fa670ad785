/*
 * Gives the UI controls typed access to their strings. Each property looks its key up through one
 * ResourceManager that is created on first use.
 */
namespace AM.UI.Controls
{
    /// <summary>
    /// The controls' texts, from the embedded AM.UI.Controls.Resources.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built on first read and kept. GetString then returns null for a key the embedded
                // resources lack.
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AM.UI.Controls.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ASDB_CONTENT_DESCRIPTION
        {
            get { return ResourceManager.GetString("ASDB_CONTENT_DESCRIPTION"); }
        }

        internal static string PROMPT_FOR_VALID_SQLPORT_NUMBER
        {
            get { return ResourceManager.GetString("PROMPT_FOR_VALID_SQLPORT_NUMBER"); }
        }
    }
}
