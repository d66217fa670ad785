/*
 * Runs the CheckRunningConsole activity once, with a new property collection that sets Silent to
 * "False". The test contains no assertions, so it fails only if something throws out of the test
 * body.
 */
using System.Windows.Forms;
using CSI.Core;
using NUnit.Framework;

namespace AM.Activities
{
    /// <summary>
    /// CheckRunningConsole_UMT to test CheckRunningConsole activity
    /// </summary>
    [TestFixture]
    public class CheckRunningConsole_UMT
    {
        /// <summary>
        /// logger
        /// </summary>
        private ConsoleLogger logger = null;

        /// <summary>
        /// CheckifRunningConsole to CheckifRunningConsole  activity 
        /// using UMT
        /// </summary>
        [Test]
        public void CheckifRunningConsole()
        {
            // The logger is kept in a field and is not otherwise used in this method.
            logger = new ConsoleLogger();
            Log.Verbose("CheckifRunningConsole");
            CheckRunningConsole act = new CheckRunningConsole();
            PropertyCollection propertyCollection = new PropertyCollection();
            propertyCollection.Add("Silent", "False");
            Log.Verbose("Property silent value is " + propertyCollection.GetProperty("Silent").Value);
            // The context wraps only the collection built here, with Silent as its single entry.
            IActivityExecutionContext context = new ActivityExecutionContext(propertyCollection);
            act.Run(context);

        }
    }
}
