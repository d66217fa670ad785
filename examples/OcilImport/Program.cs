// The business library's example: validate an OCIL file against the OCIL 2.0 schema, then import
// it into the RAM database named by the connection string.
using System;
using System.IO;
using Alvovio.AM.Business;

namespace OcilImport
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OcilImport <ocil file> <connection string>");
                // The exit codes are 2 for bad usage, 1 for invalid input or a failed import, and
                // 0 for success.
                return 2;
            }

            using (Stream file = File.OpenRead(args[0]))
            {
                string error;
                if (!OCILSchemaValidator.ValidateXMLForOCIL2(file, out error))
                {
                    Console.Error.WriteLine("invalid: " + error);
                    return 1;
                }
                Console.WriteLine("valid OCIL 2.0");

                // Validation has already read from the stream, so it is rewound here for the
                // import to read the whole file.
                file.Seek(0, SeekOrigin.Begin);
                // The connection string must be set before the import touches the database.
                SQLHelper.SetConnectionString(args[1]);
                try
                {
                    // The import sets this flag by reference. The example doesn't read it
                    // afterwards.
                    bool testActionAdded = false;
                    OCIL ocil = OCIL.NewOCIL();
                    ocil.ImportOCILQuestionnaire(file, ref testActionAdded, Environment.UserName);
                    Console.WriteLine("imported as " + ocil.Id);
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("import failed: " + ex.GetType().Name + ": " + ex.Message);
                    // Only the exception's type and message are printed, with no stack trace.
                    return 1;
                }
            }
        }
    }
}
