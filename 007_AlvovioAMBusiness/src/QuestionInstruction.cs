#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Data;

#endregion

namespace Alvovio.AM.Business
{
	/// <summary>
	/// QuestionInstruction class.
	/// </summary>
	[Serializable()]
	public class QuestionInstruction : BusinessBase<QuestionInstruction>
    {
        #region Properties

        /// <summary>
        /// Registered so CSLA tracks the value; the Id setter goes through SetProperty, so changing
        /// it marks the object dirty.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id);
		/// <summary>
		/// Gets or sets the Id for Question Instruction.
		/// </summary>
		/// <value>The Id.</value>
		public System.Guid Id
		{
			get
			{
                return GetProperty<System.Guid>(IdProperty);
			}
            set
            {
                SetProperty<System.Guid>(IdProperty, value);
            }
		}
        /// <summary>
        /// Description is read from the reader with GetString, so a database NULL arrives as an
        /// empty string.
        /// </summary>
        public static readonly PropertyInfo<System.String> DescriptionProperty = RegisterProperty<System.String>(p => p.Description);
        public System.String Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<bool> IsDoneProperty = RegisterProperty<bool>(p => p.IsDone);
		/// <summary>
		/// Gets or sets the Is Done for Question Instruction.
		/// </summary>
		/// <value>The Is Done.</value>
        public bool IsDone
		{
			get { return GetProperty<bool>(IsDoneProperty); }
			set { SetProperty<bool>(IsDoneProperty, value); }
		}

		public static readonly PropertyInfo<bool> IsRequiredProperty = RegisterProperty<bool>(p => p.IsRequired);
		/// <summary>
		/// Gets or sets the Is Required for Question Instruction.
		/// </summary>
		/// <value>The Is Required.</value>
		public bool IsRequired
		{
			get { return GetProperty<bool>(IsRequiredProperty); }
			set { SetProperty<bool>(IsRequiredProperty, value); }
		}
 
        /// <summary>
        /// Plain auto-property outside CSLA's managed fields, so Fetch does not fill it and it
        /// takes no part in dirty tracking.
        /// </summary>
        public List<QuestionInstruction> InstructionList {get; set;}

        #endregion

        #region Factory Methods

  		/// <summary>
		/// Factory method. Gets an existing <see cref="QuestionInstruction"/> object based on data in a
        /// data reader.
		/// </summary>
		/// <returns>A reference to the fetched <see cref="QuestionInstruction"/> object.</returns>
        internal static QuestionInstruction GetQuestionInstruction(SafeDataReader dr)
        {
            // Only path for building an instance from a row; the caller owns the reader and its
            // position.
            QuestionInstruction QuestionInstruction = new QuestionInstruction();
            QuestionInstruction.Fetch(dr);
            return QuestionInstruction;
        }

        #endregion

        #region Data Access

        /// <summary>
		/// Loads a <see cref="QuestionInstruction"/> object from the given data reader.
		/// </summary>
		/// <param name="dr">The data reader.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            // LoadProperty is used instead of the setters so loading from the database leaves the
            // object unmarked as changed.
            LoadProperty(DescriptionProperty, dr.GetString("Description"));
            LoadProperty(IsDoneProperty, dr.GetBoolean("IsDone"));
            LoadProperty(IsRequiredProperty, dr.GetBoolean("IsRequired"));

            // The hook args are built but never passed on, so loading does not depend on them.
            var args = new DataPortalHookArgs(dr);
    
        }

        #endregion

    }
}
