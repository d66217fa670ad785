// The installer activities' host example: plays the part of the installer framework. It creates
// the activity named on its command line, gives it the manifest, context and setup properties and
// the XML properties of a small file, puts the rest of the setup the file declares (registered
// activities, sequences, licences) into the framework's registries, runs it (a Run that throws is
// a failure; Undo when it fails) and prints its status and what it changed in the framework.
//
//   InstallerHost <activity class> <properties file>
//
// Given the database page (AM.UI.Controls.DBSelectControl) instead, it shows the page in a window
// as a wizard page would, with the context and database parameters set, and prints what the page
// reports until the window closes.
//
// The properties file:
//   <activity name="AM.BackupFiles">
//     <manifest><property name=".." value=".."/></manifest>    the activity's manifest properties
//     <context><property name=".." value=".."/></context>      the execution context's properties
//     <bag><property name=".." value=".."/></bag>              the setup's shared properties
//     <xml name="CSI.CSM.BackupFiles"><BackupFile .../></xml>  XML properties, one element each
//     <registered name=".." state="NotInstalled" enabled="true" visible="true" install="false">
//       <registered name=".." state=".."/>                     the setup's other activities and
//     </registered>                                            their children (state: CSI.Core.State)
//     <sequence name=".."><activity name=".."/></sequence>     a sequence of registered activities
//     <license feature=".." version=".." prompt=".."/>         one licence of a feature
//   </activity>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CSI.Core;

namespace InstallerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: InstallerHost <activity class> <properties file>");
                return 2;
            }

            new ConsoleLogger();
            Type type = new[] { typeof(AM.Activities.BackupFiles), typeof(AM.Content.Activities.ContentStartUpActivity), typeof(AM.UI.Controls.DBSelectControl) }
                .Select(t => t.Assembly.GetType(args[0])).FirstOrDefault(t => t != null);
            if (type == null)
            {
                Console.Error.WriteLine("no activity class " + args[0]);
                return 2;
            }

            var file = new XmlDocument();
            file.Load(args[1]);
            XmlElement root = file.DocumentElement;
            var manifest = new ActivityManifest(root.GetAttribute("name"));
            var context = new ActivityExecutionContext(new PropertyCollection());
            Load(root, "manifest", manifest.Properties);
            Load(root, "context", context.Properties);
            Load(root, "bag", PropertyBag.Instance.Properties);
            foreach (XmlElement xml in root.SelectNodes("xml"))
                foreach (XmlElement element in xml.ChildNodes.OfType<XmlElement>())
                    context.Properties.AddXml(xml.GetAttribute("name"), element.OuterXml);

            if (type == typeof(AM.UI.Controls.DBSelectControl))
                return ShowDatabasePage(context);

            foreach (XmlElement registered in root.SelectNodes("registered"))
                Register(registered);
            foreach (XmlElement sequence in root.SelectNodes("sequence"))
                ActivityRegistry.Instance.Sequences[sequence.GetAttribute("name")] = sequence.SelectNodes("activity").OfType<XmlElement>()
                    .Select(a => ActivityRegistry.Instance.Activities[a.GetAttribute("name")]).ToList();
            foreach (XmlElement license in root.SelectNodes("license"))
            {
                List<ActivityLicenseCollection> licenses;
                if (!LicenseRegistry.Instance.LicensedActivities.licenses.TryGetValue(license.GetAttribute("feature"), out licenses))
                    LicenseRegistry.Instance.LicensedActivities.licenses[license.GetAttribute("feature")] = licenses = new List<ActivityLicenseCollection>();
                licenses.Add(new ActivityLicenseCollection { LicenseVersion = license.GetAttribute("version"), PromptLicenseVersion = license.GetAttribute("prompt") });
            }

            var activity = (ActivityInstance)Activator.CreateInstance(type, true);
            activity.Manifest = manifest;
            manifest.Activity = activity;
            ActivityRegistry.Instance.Activities[manifest.Name] = manifest;

            Dictionary<string, string> before = Framework();
            IActivityResult result;
            try
            {
                result = activity.Run(context);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            if (!result.Succeeded)
                activity.Undo(context);

            Console.WriteLine("Result: " + (result.Succeeded ? "Success" : "Failure"));
            Console.WriteLine("Status: " + activity.Status.Status);
            Console.WriteLine("StatusText: " + activity.Status.StatusText);
            Console.WriteLine("FailureMessage: " + activity.FailureMessage);
            string value;
            foreach (KeyValuePair<string, string> changed in Framework().Where(p => !before.TryGetValue(p.Key, out value) || value != p.Value))
                Console.WriteLine("Changed: {0}: {1}", changed.Key, changed.Value);
            return result.Succeeded ? 0 : 1;
        }

        /// <summary>An activity of the setup other than the one that runs: registered by name, with its state and children.</summary>
        private sealed class RegisteredActivity : ActivityInstance
        {
        }

        private static ActivityManifest Register(XmlElement element)
        {
            var manifest = new ActivityManifest(element.GetAttribute("name"))
            {
                Enabled = element.GetAttribute("enabled") != "false",
                Visible = element.GetAttribute("visible") != "false",
                InstallActivity = element.GetAttribute("install") == "true"
            };
            manifest.Activity = new RegisteredActivity { Manifest = manifest };
            if (element.HasAttribute("state"))
                ((IActivityInstanceView)manifest.Activity).State.State = (State)Enum.Parse(typeof(State), element.GetAttribute("state"));
            foreach (XmlElement child in element.SelectNodes("registered"))
                manifest.Children[child.GetAttribute("name")] = Register(child);
            ActivityRegistry.Instance.Activities[manifest.Name] = manifest;
            return manifest;
        }

        /// <summary>What an activity may change in the framework: the setup's properties, the registered activities' Enabled and Visible, the licence versions.</summary>
        private static Dictionary<string, string> Framework()
        {
            var state = new Dictionary<string, string>();
            foreach (string key in PropertyBag.Instance.Properties.Keys)
                state["bag " + key] = PropertyBag.Instance.Properties[key];
            foreach (IActivityManifest registered in ActivityRegistry.Instance.Activities.Values)
                state["activity " + registered.Name] = string.Format("Enabled={0} Visible={1}", registered.Enabled, registered.Visible);
            foreach (KeyValuePair<string, List<ActivityLicenseCollection>> feature in LicenseRegistry.Instance.LicensedActivities.licenses)
                for (int i = 0; i < feature.Value.Count; i++)
                    state[string.Format("license {0}[{1}]", feature.Key, i)] = string.Format("LicenseVersion={0} PromptLicenseVersion={1}", feature.Value[i].LicenseVersion, feature.Value[i].PromptLicenseVersion);
            return state;
        }

        private static int ShowDatabasePage(ActivityExecutionContext context)
        {
            var page = new AM.UI.Controls.DBSelectControl
            {
                Context = context,
                DatabaseParameters = new AM.Activities.DatabaseParameters(AM.Activities.DatabaseType.AMDatabse),
                DatabaseType = AM.Activities.DatabaseType.AMDatabse,
                Dock = System.Windows.Forms.DockStyle.Fill
            };
            page.InputsValidated += (source, valid) => Console.WriteLine("InputsValidated: {0} {1}", valid, page.ConnectionStringToDisplay);
            var window = new System.Windows.Forms.Form { Text = "Database", Width = 560, Height = 480 };
            window.Controls.Add(page);
            System.Windows.Forms.Application.Run(window);
            Console.WriteLine("ConnectionString: " + page.ConnectionStringToDisplay);
            return 0;
        }

        private static void Load(XmlElement root, string section, PropertyCollection properties)
        {
            foreach (XmlElement property in root.SelectNodes(section + "/property"))
                properties[property.GetAttribute("name")] = property.GetAttribute("value");
        }
    }
}
