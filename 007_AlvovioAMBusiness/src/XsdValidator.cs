using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Validates an XML stream against the schemas added, collecting errors and warnings into
    /// ErrorList.
    /// </summary>
    public class XsdValidator
    {
        public List<string> ErrorList
        {
            get { return _errorList; }
            set { _errorList = value; }
        }

        public bool ValidateCompleteXML
        {
            get { return _validateCompleteXML; }
            set { _validateCompleteXML = value; }
        }

        List<string> _errorList = new List<string>();
        private Boolean _inError = false;
        XmlReaderSettings _readerSettings = new XmlReaderSettings();
        Boolean _validateCompleteXML = false;

        System.IO.Stream _xmlPathToValidate;

        /// <summary>
        /// Constructor. Internaly creates XmlReaderSettings to be validated through XSD Schema
        /// </summary>
        /// <param name="xmlPathToValidate">XML input file that requires validation</param>
        public XsdValidator(System.IO.Stream xmlPathToValidate)
        {
            _xmlPathToValidate = xmlPathToValidate;
        }

        /// <summary>
        /// Constructor. Internaly creates XmlReaderSettings to be validated through XSD Schema
        /// </summary>
        /// <param name="xmlPathToValidate">XML input file that requires validation</param>
        /// <param name="xsdPathForValidation">XSD schema that will be used to validate the XML</param>
        public XsdValidator(System.IO.Stream xmlPathToValidate, string xsdPathForValidation)
        {
            _xmlPathToValidate = xmlPathToValidate;
            // A schema that fails to load is skipped silently because AddSchema returns false
            // rather than throwing.
            AddSchema(xsdPathForValidation, false);
        }

        public XsdValidator(System.IO.Stream xmlPathToValidate, string xsdPathForValidation, Boolean DTDParsing)
        {
            _xmlPathToValidate = xmlPathToValidate;
            AddSchema(xsdPathForValidation, DTDParsing);
        }

        /// <summary>
        /// Function to add additional schema into the list
        /// </summary>
        /// <param name="xsdPath">XSD schema that will be used to validate the XML</param>
        public bool AddSchema(string xsdPath, bool requireDTDParsing)
        {
            try
            {
                if (requireDTDParsing)
                {
                    XmlReaderSettings subSettings = new XmlReaderSettings();
                    subSettings.DtdProcessing = DtdProcessing.Parse;                    
                    _readerSettings.Schemas.Add(null, XmlReader.Create(xsdPath, subSettings));
                }
                else
                {
                    _readerSettings.Schemas.Add(null, xsdPath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Main class to validate the Schema
        /// </summary>
        /// <returns>
        /// Boolean.
        /// True if validation is succesful, false otherwise
        /// </returns>
        public bool isValid()
        {
            try
            {
                //Add the settings
                _readerSettings.ValidationEventHandler += new ValidationEventHandler(ValidationErrorHandler);
                _readerSettings.ValidationType = ValidationType.Schema;
                _readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                //We might have to parse DTD in case we need to validate the entited definces
                _readerSettings.DtdProcessing = DtdProcessing.Parse;
                // A null resolver means no external DTD or entity is fetched while the document's
                // own DTD is parsed.
                _readerSettings.XmlResolver = null;

                //Load the file to be validated
                XmlReader reader = XmlReader.Create(_xmlPathToValidate, _readerSettings);

                while (reader.Read())
                {
                    // Unless ValidateCompleteXML is set, reading stops at the first problem, so
                    // ErrorList usually holds one entry.
                    if (_inError && !_validateCompleteXML)
                    {
                        break;
                    }
                }

                if (_inError)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // A malformed document throws rather than raising a validation event, so it
                // returns false with ErrorList left empty.
                return false;
            }

            return true;
        }

        private void ValidationErrorHandler(Object obj, ValidationEventArgs e)
        {
            // Warnings set the error flag too, so any warning makes isValid return false.
            _inError = true;

            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    _errorList.Add(
                        string.Format(Alvovio.AM.Business.Resources.Localizable.ValidationError, e.Exception.LineNumber, e.Exception.LinePosition, e.Message));
                    break;
                case XmlSeverityType.Warning:
                    _errorList.Add(
                        string.Format(Alvovio.AM.Business.Resources.Localizable.ValidationWarning, e.Exception.LineNumber, e.Exception.LinePosition, e.Message));
                    break;
                default:
                    break;
            }
        }
    }
}
