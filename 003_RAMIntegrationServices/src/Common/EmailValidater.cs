/*
 * Checks an e-mail address against a format pattern and a maximum length read from
 * RAMUserBizObject, throwing InvalidEmailException if either check fails. Null or empty input is
 * accepted without any check.
 */
using System;
using System.Text.RegularExpressions;
using RAM.IntegrationServices.Buisness;
using RAM.IntegrationServices.Interfaces.Exceptions;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Common
{
    class EmailValidater : IEmailValidater
    {
        private const string ValidEmailAddresPattern = @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$";

        private RAMUserBizObject _userBizObject;

        public EmailValidater(RAMUserBizObject userObj)
        {
            _userBizObject = userObj;
        }

        public void Validate(string emailToValidate)
        {
            Boolean validEmail = true;

            if (!string.IsNullOrEmpty(emailToValidate))
            {
                validEmail = Regex.Match(emailToValidate, ValidEmailAddresPattern).Success;
                if (!validEmail)
                {
                    throw new InvalidEmailException();
                }

                // Validate email length
                if (emailToValidate.Length > _userBizObject.GetEmailAddressMaxLength())
                {
                    throw new InvalidEmailException();
                }
            }
        }

        
    }
}
