/*
 * Runs GetCachedRAMProperties once, with a new property collection that sets Silent to "False".
 * Because of the Ignore attribute, NUnit skips this test. If it is run, it can fail only when Run
 * throws, since it makes no assertions.
 */
using System.Windows.Forms;
using CSI.Core;
using NUnit.Framework;

namespace AM.Activities
{
    /// <summary>
    /// GetCachedRAMProperties_UMT to test GetCachedRAMProperties activity
    /// </summary>
    [TestFixture]
    public class GetCachedRAMProperties_UMT
    {
        /// <summary>
        /// logger
        /// </summary>
        private ConsoleLogger logger = null;

        /// <summary>
        /// Runs the GetCachedRAMProperties activity
        /// using UMT
        /// </summary>
        [Test]
        [IgnoreAttribute("Ignore the UninstallLegacyVersion_UMT on the build machine")]
        public void CheckifRunningConsole()
        {
            logger = new ConsoleLogger();
            Log.Verbose("UninstallLegacyVersion");
            GetCachedRAMProperties act = new GetCachedRAMProperties();
            PropertyCollection propertyCollection = new PropertyCollection();
            propertyCollection.Add("Silent", "False");
            Log.Verbose("Property silent value is " + propertyCollection.GetProperty("Silent").Value);
            // The context wraps only this one-entry collection.
            IActivityExecutionContext context = new ActivityExecutionContext(propertyCollection);
            act.Run(context);

        }
    }
}
