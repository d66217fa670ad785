/*
 * Implements the user operations of a WCF service: checking that an account exists, adding an
 * account or returning the existing one, and looking up an account's GUID. Every operation runs
 * the same pipeline. It logs the caller and the input, then requires the Windows caller to be an
 * admin or power user. It then builds one RAMUserBizObject, validates the input through validators
 * the factory builds around that object, and performs the work on the same object. Validation and
 * work failures are turned into typed FaultExceptions for the client, and the business object is
 * disposed in a finally block on every path that created it.
 */
using System;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Interfaces.DataContracts;
using System.ServiceModel;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAM.IntegrationServices.Interfaces.Exceptions;

namespace RAM.IntegrationServices.Buisness
{
    /// <summary>
    /// Stateless: every call creates and disposes its own business object, so no data is shared
    /// between calls.
    /// </summary>
    internal class UserServiceManager : RAM.IntegrationServices.Interfaces.Interfaces.IUserServiceManager,
                                        RAM.IntegrationServices.Interfaces.IRAMUserService
    {
        #region IUserServiceManager Members

        /// <summary>
        /// Returns whether the account is known to the business layer. The lookup runs only after
        /// authorization and parameter validation pass, and each failure along the way reaches the
        /// client as a fault.
        /// </summary>
        public bool DoesUserExist(string SAMAccountName)
        {
            //Added logged-in user information to logs
            Logger.Instance.WriteLoggedInUserIdentity();

            bool userExists = false;

            Logger.Instance.Verbose(string.Format("UserServiceManager - DoesUserExist: SAM Account Name: {0}", SAMAccountName));
            
            // Is the person running this service allowed to run it?
            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            // Either role is enough; only a caller with neither role is refused here, before any
            // business object exists, so the finally block below has nothing to dispose.
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("UserServiceManager - DoesUserExist: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            // Stays null if the constructor throws, which is why the finally block checks for null
            // before disposing.
            RAMUserBizObject userBO = null;
            try
            {
                // A construction failure is reported as UnhandledException with the original
                // message and stack trace; the outer finally still runs but finds userBO null.
                try
                {
                    userBO = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - DoesUserExist: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                // Validate Arguments
                try
                {
                    // The validator is built around the same business object used for the lookup,
                    // so validation and the query share one instance.
                    ISAMAccountValidater samAccountValidater = RAMObjectFactory.GetSAMAccountValidater(userBO);
                    samAccountValidater.ValidateSAMAccountParameter(SAMAccountName);
                }
                catch (ArgumentNullException anExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - DoesUserExist: ArgumentNullException Exception - {0}", anExp.Message));
                    // ParamName is copied into the fault so the client learns which argument was
                    // null; there is no separate ArgumentException catch here, so any other
                    // argument error falls to the generic handler below.
                    throw new FaultException<InvalidArgument>(
                        
                        new InvalidArgument()
                        {
                            ArgumentName = anExp.ParamName,
                            Message = anExp.Message
                        },
                        anExp.Message
                        );
                }
                catch (RAM.IntegrationServices.Interfaces.Exceptions.AccessDeniedException adExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - DoesUserExist: AccessDeniedException Exception - {0}", adExp.Message));
                    // This AccessDenied fault carries a Message, unlike the fault from the role
                    // check above, which passes the text only as the fault reason.
                    throw new FaultException<AccessDenied>(new AccessDenied() {Message = Resource.AccessDenied},
                        Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - DoesUserExist: Exception - {0}", ex.Message));
                    // The FaultExceptions thrown from the catch blocks above leave this try block,
                    // so they are not caught again by the lookup try that follows.
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                try
                {
                    userExists = userBO.IsUserExists(SAMAccountName);
                    Logger.Instance.Verbose(string.Format("UserServiceManager - DoesUserExist: User {0} Exists: {1}", SAMAccountName, userExists.ToString()));
                    return userExists;
                }
                catch (Exception ex)
                {
                    // Unlike the earlier handlers, this logs the whole exception through its
                    // ToString form, including the inner exceptions and stack, rather than only
                    // Message.
                    Logger.Instance.Error(string.Format("UserServiceManager - DoesUserExist: Exception - {0}", ex));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }
            }
            finally
            {
                // Runs after the return or after any fault above, so the business object is
                // released on success and on failure alike.
                if (null != userBO)
                    userBO.Dispose();
            }
        }

        /// <summary>
        /// Returns the GUID of the account, creating it if needed; when the SAM account name
        /// already exists, the existing GUID comes back and no new account is created.
        /// </summary>
        public Guid AddUser(ADAccountInfo accountInfo)
        {
            //Added logged-in user information to logs
            Logger.Instance.WriteLoggedInUserIdentity();

            Logger.Instance.Verbose(string.Format("UserServiceManager - AddUser: SAM Account Name: {0}, Is Group: {1}, EmailAddress: {2}", accountInfo.SAMAccountName, accountInfo.IsGroup, accountInfo.EmailAddress));
            
            // Is the person running this service allowed to run it?
            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            // Same admin-or-power-user gate as DoesUserExist; it is checked before the business
            // object is built.
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("UserServiceManager - AddUser: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMUserBizObject add_userBO = null;
            try
            {
                try
                {
                    add_userBO = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                // Validate Arguments
                try
                {
                    ISAMAccountValidater samAccountValidater = RAMObjectFactory.GetSAMAccountValidater(add_userBO);
                    // The whole ADAccountInfo is validated here, whereas DoesUserExist validates
                    // only the name string.
                    samAccountValidater.ValidateSAMAccount(accountInfo);

                    IEmailValidater emailValidater = RAMObjectFactory.GetEmailValidater(add_userBO);
                    // Runs only if the SAM account validation passed, so an input with both faults
                    // reports the SAM account problem.
                    emailValidater.Validate(accountInfo.EmailAddress);
                }
                catch (ArgumentNullException anExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: ArgumentNullException Exception - {0}", anExp.Message));
                    throw new FaultException<InvalidArgument>(
                        
                        new InvalidArgument()
                        {
                            ArgumentName = anExp.ParamName,
                            Message = anExp.Message
                        },
                        anExp.Message
                        );
                }
                catch (InvalidSAMAccountException isaExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: InvalidSAMAccountException Exception - {0}", isaExp.Message));
                    // The fault names the argument through a resource string instead of echoing
                    // the submitted account name, and uses the validator's message.
                    throw new FaultException<InvalidSAMAccountName>(
                        
                        new InvalidSAMAccountName()
                        {
                            SAMAccountName = Resource.SAMAccountNameArgument,
                            Message = isaExp.Message
                        },
                        isaExp.Message
                        );
                }
                catch (InvalidEmailException iaExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: InvalidSAMAccountException Exception - {0}", iaExp.Message));
                    // The client gets the resource text for an invalid email in both the detail
                    // and the reason, not the validator's own message.
                    throw new FaultException<InvalidEmail>(
                        
                        new InvalidEmail()
                        {
                            EmailAddress = Resource.EmailArgument,
                            Message = Resource.InvalidEMail
                        },
                        Resource.InvalidEMail
                        );

                }
                catch (ArgumentException argExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: ArgumentException Exception - {0}", argExp.Message));
                    // Placed after the ArgumentNullException catch because ArgumentNullException
                    // derives from ArgumentException; reversing the order would route null
                    // arguments here and fail to compile.
                    throw new FaultException<InvalidArgument>(
                        
                        new InvalidArgument()
                        {
                            ArgumentName = argExp.ParamName,
                            Message = argExp.Message
                        },
                        argExp.Message
                        );
                }
                catch (RAM.IntegrationServices.Interfaces.Exceptions.AccessDeniedException adExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: AccessDeniedException Exception - {0}", adExp.Message));
                    throw new FaultException<AccessDenied>(new AccessDenied() { Message = Resource.AccessDenied }, Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: Exception - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                // If the user already exists, return that User's ID
                try
                {
                    // Existing account: its display name is updated through
                    // UpdateUserAccountWithDisplayName and its GUID is returned with a warning,
                    // and AddGroupUsers is not called on this path.
                    if (add_userBO.IsUserExists(accountInfo.SAMAccountName))
                    {
                        //update existing user's AD account if Display Name is empty
                        add_userBO.UpdateUserAccountWithDisplayName(accountInfo);
                        Logger.Instance.Warning(String.Format("UserServiceManager - AddUser: Warning - {0}. Trying to return the exsiting User GUID.", Resource.AccountAlreadyExists));
                        return add_userBO.GetExistingUserGUID(accountInfo.SAMAccountName);
                    }

                    
                    // New account: the user is added first and the group mapping is updated by
                    // account name afterwards, so a failure in AddGroupUsers still reports a fault
                    // even though AddUSer has already run.
                    Guid userId = add_userBO.AddUSer(accountInfo);
                    //Update Group User Mapping
                    add_userBO.AddGroupUsers(accountInfo.SAMAccountName);   
                    Logger.Instance.Verbose(string.Format("UserServiceManager - AddUser: User GUID for created user {0} is {1}", accountInfo.SAMAccountName, userId.ToString()));                 
            
                    return userId;
                }
                catch (Exception ex)
                {
                    // Errors from the existence check, the update, the add or the group mapping
                    // all end up here as one UnhandledException fault.
                    Logger.Instance.Error(string.Format("UserServiceManager - AddUser: Exception - {0}", ex));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }
            }
            finally
            {
                // The business object is released whether the existing GUID, the new GUID or a
                // fault left the try block.
                if (null != add_userBO)
                    add_userBO.Dispose();
            }
        }

        /// <summary>
        /// Returns the stored GUID for an account name, after the same authorization gate and
        /// through the same fault mapping as AddUser.
        /// </summary>
        public Guid GetUserID(string samAccountName)
        {
            //Added logged-in user information to logs
            Logger.Instance.WriteLoggedInUserIdentity();

            Logger.Instance.Verbose(string.Format("UserServiceManager - GetUserID: SAM Account Name: {0}", samAccountName));
            
            // Is the person running this service allowed to run it?
            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("UserServiceManager - GetUserID: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMUserBizObject get_userBO = null;    
            try
            {
                try
                {
                    get_userBO = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                // Validate Arguments
                try
                {
                    ISAMAccountValidater samAccountValidater = RAMObjectFactory.GetSAMAccountValidater(get_userBO);
                    // ValidateSAMAccountExists is called here instead of the parameter-only check,
                    // so a name that passes the format checks but has no account can surface as
                    // InvalidSAMAccountException before the GUID lookup.
                    samAccountValidater.ValidateSAMAccountExists(samAccountName);
                }
                catch (ArgumentNullException anExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: ArgumentNullException Exception - {0}", anExp.Message));
                    throw new FaultException<InvalidArgument>(
                        
                        new InvalidArgument()
                        {
                            ArgumentName = anExp.ParamName,
                            Message = anExp.Message
                        },
                        anExp.Message
                        );
                }
                catch (InvalidSAMAccountException isaExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: InvalidSAMAccountException Exception - {0}", isaExp.Message));
                    throw new FaultException<InvalidSAMAccountName>(
                        
                        new InvalidSAMAccountName()
                        {
                            SAMAccountName = Resource.SAMAccountNameArgument,
                            Message = isaExp.Message
                        },
                        isaExp.Message
                        );
                    
                }
                catch (ArgumentException argExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: ArgumentException Exception - {0}", argExp.Message));
                    // Catches argument errors other than null ones, which are handled by the
                    // earlier and more specific catch.
                    throw new FaultException<InvalidArgument>(
                        
                        new InvalidArgument()
                        {
                            ArgumentName = argExp.ParamName,
                            Message = argExp.Message
                        },
                        argExp.Message
                        );
                }
                catch (RAM.IntegrationServices.Interfaces.Exceptions.AccessDeniedException adExp)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: AccessDeniedException Exception - {0}", adExp.Message));
                    throw new FaultException<AccessDenied>(new AccessDenied() { Message = Resource.AccessDenied }, Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: Exception - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }

                try
                {
                    // The GUID comes from GetExistingUserGUID, the same call AddUser uses for
                    // accounts that already exist.
                    Guid userGUID = get_userBO.GetExistingUserGUID(samAccountName);
                    Logger.Instance.Verbose(string.Format("UserServiceManager - GetUserID: User GUID for user {0} is {1}", samAccountName, userGUID.ToString()));
                    return userGUID;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("UserServiceManager - GetUserID: Exception - {0}", ex));
                    throw new FaultException<UnhandledException>(

                        new UnhandledException()
                        {
                            ExceptionMessage = ex.Message,
                            StackTrace = ex.StackTrace
                        });
                }
            }
            finally
            {
                // Disposes the business object created above, whether the GUID was returned or a
                // fault was thrown.
                if (null != get_userBO)
                    get_userBO.Dispose();

            }
        }

        #endregion
    }
}
