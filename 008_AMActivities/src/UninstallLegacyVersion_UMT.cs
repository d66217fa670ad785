/*
 * Runs UninstallLegacyVersion once, with Silent set to "False" and
 * CSI.CurrentMsiPackageProductCode set to a braced GUID string. NUnit skips this test because of
 * the Ignore attribute. The test has no assertions.
 */
using System.Windows.Forms;
using CSI.Core;
using NUnit.Framework;

namespace AM.Activities
{
	/// <summary>
	/// UninstallLegacyVersion_UMT to test UninstallLegacyVersion activity
	/// </summary>
	[TestFixture]
	public class UninstallLegacyVersion_UMT
	{
		/// <summary>
		/// logger
		/// </summary>
		private ConsoleLogger logger = null;

		/// <summary>
		/// Runs the UninstallLegacyVersion activity
		/// using UMT
		/// </summary>
        [IgnoreAttribute("Ignore the UninstallLegacyVersion_UMT on the build machine")]
        [Test]
		public void CheckifRunningConsole()
		{
			logger = new ConsoleLogger();
			Log.Verbose("UninstallLegacyVersion");
			UninstallLegacyVersion act = new UninstallLegacyVersion();
			PropertyCollection propertyCollection = new PropertyCollection();
			propertyCollection.Add("Silent", "False");
			// The product code goes into the same collection that backs the context, next to
			// Silent.
			propertyCollection.Add("CSI.CurrentMsiPackageProductCode", "{E5B52BC7-B2E2-4059-9231-D1277F89CEF4}");
			Log.Verbose("Property silent value is " + propertyCollection.GetProperty("Silent").Value);
			IActivityExecutionContext context = new ActivityExecutionContext(propertyCollection);
			act.Run(context);

		}
	}
}
