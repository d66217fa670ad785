namespace Alvovio.AM.Business
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.IO;
    using System.Xml.Schema;
    using System.Configuration;

    /// <summary>
    /// Validates checklist XML against ocil-2.0.xsd plus xml.xsd taken from a schema directory.
    /// </summary>
    public class OCILSchemaValidator
    {

        /// <summary>
        /// API for OCIL Validation.
        /// </summary>
        /// <param name="xmlFileStream">Stream to be validated.</param>
        /// <param name="errorMessage">It gets the error message.</param>
        /// <returns>Returns true if its succeeds, otherwise false.</returns>
        public static bool ValidateXMLForOCIL2(Stream xmlFileStream, out string errorMessage)
        {
            string disableSchemaValidation = ConfigurationManager.AppSettings["DisableSchemaValidation"];

            // The case-insensitive "true" setting skips validation and reports success without
            // reading the stream.
            if ((string.Compare(disableSchemaValidation, "true", true) == 0))
            {
                errorMessage = String.Empty;
                return true;
            }

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // Schemas are expected beside the executing assembly.
            string exeFolderPath = Path.GetDirectoryName(currentAssembly.Location);

            return Validate(xmlFileStream, exeFolderPath, out errorMessage);
        }

        /// <summary>
        /// API for OCIL Validation.
        /// </summary>
        /// <param name="xmlFileStream">Stream to be validated.</param>
        /// <param name="schemaDir">Schema directory</param>        
        /// <param name="errorMessage">It gets the error message.</param>
        /// <returns>Returns true if its succeeds, otherwise false.</returns>
        public static bool ValidateXMLForOCIL2(Stream xmlFileStream, string schemaDir, out string errorMessage)
        {
            return Validate(xmlFileStream, schemaDir, out errorMessage);
        }

        /// <summary>
        /// This is the helper method that actually does the validation.
        /// </summary>
        /// <param name="xmlFileStream">Stream to be validated.</param>
        /// <param name="schemaDir">Schema directory</param>
        /// <param name="errorMessage">It gets the error message.</param>
        /// <returns>Returns true if its succeeds, otherwise false.</returns>
        private static bool Validate(Stream xmlFileStream, string schemaDir, out string errorMessage)
        {
            bool result = false;
            string ocil20SchemaFile = Path.Combine(schemaDir, "ocil-2.0.xsd");
            string xmlSchemaFile = Path.Combine(schemaDir, "xml.xsd");

            // Throws when either schema file is missing, so a missing file raises an exception
            // rather than returning false.
            CheckIfFileExists(ocil20SchemaFile, out errorMessage);
            CheckIfFileExists(xmlSchemaFile, out errorMessage);

            XsdValidator validator = new XsdValidator(xmlFileStream, ocil20SchemaFile);
            // xml.xsd is loaded with DTD parsing because that schema carries a DTD.
            validator.AddSchema(xmlSchemaFile, true);

            //Perform Validation
            if (validator.isValid())
            {
                errorMessage = String.Empty;
                result = true;
            }
            else
            {
                // Only the first error or warning is reported; a failure that raised an exception
                // rather than a validation event leaves this null.
                errorMessage = Enumerable.FirstOrDefault(validator.ErrorList);
            }

            return result;
        }

        /// <summary>
        /// This is the helper method to check if file really (any kind of file, xml, dll, etc..) exists.
        /// </summary>
        /// <param name="file">FileName for which the check is made for its existence.</param>
        /// <param name="errorMessage">It gets the error message.</param>
        private static void CheckIfFileExists(string file, out string errorMessage)
        {
            if (File.Exists(file))
            {
                errorMessage = string.Empty;
                return;
            }

            errorMessage = string.Format("XSD Validation failed as the required file '{0}' does not exists.", file);
            throw new Exception(errorMessage);
        }

    }
}
