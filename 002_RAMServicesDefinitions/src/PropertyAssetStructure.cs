/*
 * Groups assets under a property name together with per-question exception lists, and compares and
 * hashes by PropertyName alone. GetExceptionsForQuestion stores the question ID in a field and
 * then hands SearchExceptions to List.Find, which reads that field for each entry, so the field
 * must be set before Find runs.
 */
using System;
using System.Collections.Generic;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class PropertyAssetStructure
    {
        private string _propertyName;
        private List<GenericAsset> _assets;
        private List<ExceptionsStructure> _exceptions;
        private string _searchForQuestion;

        /// <summary>
        /// Both lists start empty and PropertyName null; the setters below can replace either list
        /// with null.
        /// </summary>
        public PropertyAssetStructure()
        {
            _assets = new List<GenericAsset>();
            _exceptions = new List<ExceptionsStructure>();
        }

        public PropertyAssetStructure(string propertyName)
        {
            _assets = new List<GenericAsset>();
            _exceptions = new List<ExceptionsStructure>();
            this.PropertyName = propertyName;
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
            }
        }

        public List<GenericAsset> Assets
        {
            get
            {
                return _assets;
            }
            set
            {
                _assets = value;
            }
        }

        public List<ExceptionsStructure> ExceptionsPerQuestion
        {
            get
            {
                return _exceptions;
            }
            set
            {
                _exceptions = value;
            }
        }

        public List<GenericAsset> GetExceptionsForQuestion(string questionId)
        {
            _searchForQuestion = questionId;

            // Find returns the first entry whose QuestionID matches, or null when none does; the
            // matched list itself is returned, not a copy.
            ExceptionsStructure found = _exceptions.Find(SearchExceptions);

            if (found == null)
            {
                return null;
            }
            else
            {
                return found.Exceptions;
            }
        }

        private bool SearchExceptions(ExceptionsStructure excepStruct)
        {
            // Null and empty IDs count as equal and the comparison is ordinal, so "Q1" matches
            // "Q1" but not "q1".
            return string.Equals(excepStruct.QuestionID ?? string.Empty, _searchForQuestion ?? string.Empty, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            // A different type throws InvalidCastException; a null argument or a null PropertyName
            // throws NullReferenceException.
            PropertyAssetStructure asset = (PropertyAssetStructure)obj;
            return this.PropertyName.Equals(asset.PropertyName);
        }

        public override int GetHashCode()
        {
            return this.PropertyName.GetHashCode();
        }
    }
}
