/*
 * Groups a list of asset exceptions under one question ID, with equality and hashing based on
 * QuestionID alone.
 */
using System.Collections.Generic;

namespace RAMServices.Definitions
{
    public class ExceptionsStructure
    {
        private List<GenericAsset> _exceptions;
        private string _questionid;

        public List<GenericAsset> Exceptions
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

        public string QuestionID
        {
            get
            {
                return _questionid;
            }
            set
            {
                _questionid = value;
            }
        }

        public override bool Equals(object obj)
        {
            // Throws InvalidCastException for another type; a null argument, or a null QuestionID
            // on this instance, throws NullReferenceException.
            ExceptionsStructure e = (ExceptionsStructure)obj;
            return this.QuestionID.Equals(e.QuestionID);
        }

        public override int GetHashCode()
        {
            // Matches Equals, so QuestionID must be set before the object is used as a dictionary
            // or set key.
            return this.QuestionID.GetHashCode();
        }
    }
}
