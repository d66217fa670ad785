// The installer activities' host example: plays the part of the installer framework. It creates
// the activity named on its command line, gives it the manifest, context and setup properties and
// the XML properties of a small file, runs it (Undo when it fails) and prints its status.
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
//   </activity>
using System;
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

            var activity = (ActivityInstance)Activator.CreateInstance(type, true);
            activity.Manifest = manifest;
            manifest.Activity = activity;
            ActivityRegistry.Instance.Activities[manifest.Name] = manifest;

            IActivityResult result = activity.Run(context);
            if (!result.Succeeded)
                activity.Undo(context);

            Console.WriteLine("Result: " + (result.Succeeded ? "Success" : "Failure"));
            Console.WriteLine("Status: " + activity.Status.Status);
            Console.WriteLine("StatusText: " + activity.Status.StatusText);
            Console.WriteLine("FailureMessage: " + activity.FailureMessage);
            return result.Succeeded ? 0 : 1;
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
