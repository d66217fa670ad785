/*
 * Exposes invitation creation and progress lookups as WCF operations, and each of the four service
 * operations follows the same guarded sequence. It logs the caller and its input, then rejects
 * anyone who is neither an admin nor a power user with an AccessDenied fault. It then creates the
 * business objects it needs and, in all but GetAllInvitationProgress, validates arguments through
 * validators built around those objects. The work itself is handed to
 * RAMStorageInvitationBizObject. Exceptions at each stage are logged and turned into typed
 * FaultException values, so clients receive a declared fault instead of a raw exception, and a
 * finally block disposes whatever objects were built. The log helpers swallow their own errors, so
 * logging cannot change an operation's result.
 */
using System;
using System.ServiceModel;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Exceptions;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Buisness
{
    /// <summary>
    /// Serves both IInvitationServiceManager and IRAMInvitationService with the same methods. It
    /// has no fields, so no state carries between calls and each call builds and disposes its own
    /// business objects.
    /// </summary>
    internal class InvitationServiceManager : IInvitationServiceManager, IRAMInvitationService
    {
        /// <summary>
        /// Returns the invitations produced by RAMStorageInvitationBizObject.CreateInvitations, but
        /// only after defaults are filled in and the request has been validated. Each failure stage
        /// maps to its own fault type.
        /// </summary>
        public InvitationInfo[] CreateInvitations(InvitationCreationRequest request)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            // Logs the request as the client sent it, before
            // SetInvitationCreationRequestDefaultValues runs, so the log shows the caller's own
            // values. A null request is simply not logged.
            LogInvitationCreationRequest(request);
            
            // Authorization uses the WCF caller's Windows identity and runs before any business
            // object exists. A denied caller therefore allocates nothing and throws before the try
            // and finally blocks.
            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
				Logger.Instance.Verbose(string.Format("InvitationServiceManager - CreateInvitations: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            // Declared as null outside the try so the finally block can tell which objects were
            // actually constructed.
            RAMStorageInvitationBizObject storageInvitationObj = null;
            RAMStorageQuestionnaireBizObject storageQuestionnaireObj = null;
            RAMUserBizObject userBizObject = null;

            try
            {
                try
                {
                    // If a later constructor throws, the earlier objects are already assigned and
                    // still get disposed. For example, a failure in RAMUserBizObject leaves two
                    // objects for the finally block to clean up.
                    storageInvitationObj = new RAMStorageInvitationBizObject();
                    storageQuestionnaireObj = new RAMStorageQuestionnaireBizObject();
                    userBizObject = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // Passed by ref, so the validator and CreateInvitations below work on
                    // whichever request instance this call leaves in the variable.
                    storageInvitationObj.SetInvitationCreationRequestDefaultValues(ref request);
                    // The validator is built from the same three business objects used for
                    // creation, so validation and creation read the same storage and user data.
                    IInvitationRequestValidater invitationRequestValidater = RAMObjectFactory.GetInvitationRequestValidater(userBizObject, storageQuestionnaireObj, storageInvitationObj);
                    invitationRequestValidater.ValidateInvitationRequestValid(request); 
                }
                catch (ArgumentNullException argNullExec)
                {
                    // ArgumentNullException must be caught ahead of ArgumentException, its base
                    // class, because C# rejects a derived-type catch that comes after its base
                    // type.
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: ArgumentNullException Exception - {0}", argNullExec.Message));
                    // The fault carries both the parameter name and the message, so a client can
                    // tell which argument was rejected.
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argNullExec.ParamName, Message = argNullExec.Message },
                        argNullExec.Message);
                }
                catch (QuestionnaireNotFoundException questNotFoundExec)
                {
                    // A missing questionnaire is reported to the client as an InvalidArgument
                    // fault, the same contract used for a bad argument.
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: QuestionnaireNotFoundException Exception - {0}", questNotFoundExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = questNotFoundExec.ParamName, Message = questNotFoundExec.Message },
                        questNotFoundExec.Message);
                }
                catch (InvalidSAMAccountException invSamAccNameExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: InvalidSAMAccountException Exception - {0}", invSamAccNameExec.Message));
                    // SAMAccountName is filled from a resource string naming the argument, not
                    // from the rejected account value. The exception text becomes the fault
                    // reason.
                    throw new FaultException<InvalidSAMAccountName>(
                        new InvalidSAMAccountName { SAMAccountName = Resource.SAMAccountNameArgument, Message = invSamAccNameExec.Message },
                        invSamAccNameExec.Message);
                }
                catch (ArgumentException argExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: ArgumentException Exception - {0}", argExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argExec.ParamName, Message = argExec.Message },
                        argExec.Message);
                }
                catch (AccessDeniedException accDeniedExec)
                {
                    // The client sees only the resource message; the exception's own text is
                    // written only to the log.
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: AccessDeniedException Exception - {0}", accDeniedExec.Message));
                    throw new FaultException<AccessDenied>(
                        new AccessDenied { Message = Resource.AccessDenied },
                        Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    // Any other validation exception becomes an UnhandledException fault carrying
                    // its message and stack trace.
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: Exception - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // Reached only when validation passed. Every exception from the creation step
                    // shares one UnhandledException mapping, whatever its type.
                    return storageInvitationObj.CreateInvitations(request, userBizObject);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - CreateInvitations: Exception while creating invitations - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }
            finally
            {
                // Objects are disposed in the reverse order of their creation.
                if (userBizObject != null)
                    userBizObject.Dispose();
                if (storageQuestionnaireObj != null)
                    storageQuestionnaireObj.Dispose();
                if (storageInvitationObj != null)
                    storageInvitationObj.Dispose();
            }
        }

        /// <summary>
        /// Writes the invitation name, questionnaire ID and user IDs at verbose level. Any
        /// exception is swallowed so that logging never fails the request.
        /// </summary>
        private void LogInvitationCreationRequest(InvitationCreationRequest request)
        {
            try
            {
                if (request != null)
                {
                    Logger.Instance.Verbose("InvitationServiceManager - LogInvitationCreationRequest: InvitationName: {0}, QuestionnaireID: {1}", request.InvitationName, request.QuestionnaireID);
                    LogUserData(request.UserData);
                }
            }
            catch
            {
                // Eat the Exception
            }
        }

        private void LogUserData(UserData[] userData)
        {
            try
            {
                // A null array or a null entry throws here. The catch then stops logging for the
                // remaining users without affecting the operation.
                foreach (UserData user in userData)
                {
                    // Entries with a null UserID are skipped rather than logged as blanks.
                    if (user.UserID != null)
                    {
                        Logger.Instance.Verbose("InvitationServiceManager - LogUserData: UserID: {0}", user.UserID);
                    }
                }
            }
            catch
            {
                // Eat the Exception
            }
        }

        /// <summary>
        /// Logs the account and both GUIDs of each invitation. Errors, such as from a null array,
        /// are swallowed.
        /// </summary>
        private void LogInvitations(InvitationInfo[] createdInvitations)
        {
            try
            {
                foreach (InvitationInfo invitation in createdInvitations)
                {
                    Logger.Instance.Verbose("InvitationServiceManager - LogCreatedInvitations: AccountID: {0}, InvitationID: {1}, InvitationGroupID: {2}", invitation.AccountID, invitation.InvitationID, invitation.InvitationGroupID);
                }
            }
            catch
            {
                // Eat the Exception
            }
        }

        /// <summary>
        /// Looks up progress for one invitation by its GUID. Guid.Empty is rejected by the
        /// validator as an InvalidArgument fault before storage is queried.
        /// </summary>
        public InvitationProgress GetUserInvitationProgress(Guid invitationGuid)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            Logger.Instance.Verbose("InvitationServiceManager - GetUserInvitationProgress: invitationGuid: {0}", invitationGuid);

            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("InvitationServiceManager - GetUserInvitationProgress: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMStorageInvitationBizObject storageInvitationObj = null;

            try
            {
                try
                {
                    storageInvitationObj = new RAMStorageInvitationBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // Only the invitation GUID is checked here. The single-argument validator
                    // constructor leaves the SAM account validator unset, and this path does not
                    // need it.
                    IInvitationProgressValidater invitationProgressValidater = RAMObjectFactory.GetInvitationProgressValidater(storageInvitationObj);
                    invitationProgressValidater.ValidInvitationGUID(invitationGuid);
                }
                catch (ArgumentNullException argNullExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: ArgumentNullException Exception - {0}", argNullExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argNullExec.ParamName, Message = argNullExec.Message },
                        argNullExec.Message);
                }
                catch (ArgumentException argExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: ArgumentException Exception - {0}", argExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argExec.ParamName, Message = argExec.Message },
                        argExec.Message);
                }
                catch (AccessDeniedException accDeniedExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: AccessDeniedException Exception - {0}", accDeniedExec.Message));
                    throw new FaultException<AccessDenied>(
                        new AccessDenied { Message = Resource.AccessDenied },
                        Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: Exception - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    InvitationProgress progress = storageInvitationObj.GetUserInvitationProgress(invitationGuid);
                    // The result is logged before it is returned. LogInvitationProgress swallows
                    // its own errors, so even a null result is returned unchanged.
                    LogInvitationProgress(progress);
                    return progress;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetUserInvitationProgress: Exception while getting invitation progress - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }
            finally
            {
                if (storageInvitationObj != null)
                {
                    storageInvitationObj.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up one user's progress within an invitation group. Both the group GUID and the
        /// user must pass validation before storage is queried.
        /// </summary>
        public InvitationProgress GetInvitationProgress(Guid invitationGroupGuid, Guid userID)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            Logger.Instance.Verbose("InvitationServiceManager - GetInvitationProgress: invitationGroupGuid: {0}, userID: {1}", invitationGroupGuid, userID);
            
            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("InvitationServiceManager - GetInvitationProgress: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMStorageInvitationBizObject storageInvitationObj = null;
            RAMUserBizObject userBizObject = null;

            try
            {
                try
                {
                    storageInvitationObj = new RAMStorageInvitationBizObject();
                    userBizObject = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
                try
                {
                    IInvitationProgressValidater invitationProgressValidater = RAMObjectFactory.GetInvitationProgressValidater(storageInvitationObj);
                    // Guid.Empty as the group GUID throws an ArgumentException, which becomes an
                    // InvalidArgument fault below.
                    invitationProgressValidater.ValidInvitationGroupGUID(invitationGroupGuid);

                    // Validate for UserID
                    ISAMAccountValidater samAccountValidater = new SAMAccountValidater(userBizObject);
                    // The user GUID is first passed to GetUserName, and whatever comes back is
                    // validated as a SAM account. This ties the userID check to the user business
                    // object created above.
                    samAccountValidater.ValidateSAMAccount(userBizObject.GetUserName(userID));
                }
                catch (ArgumentNullException argNullExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: ArgumentNullException Exception - {0}", argNullExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argNullExec.ParamName, Message = argNullExec.Message },
                        argNullExec.Message);
                }
                catch (InvalidSAMAccountException invSamAccNameExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: InvalidSAMAccountException Exception - {0}", invSamAccNameExec.Message));
                    // Unlike in CreateInvitations, the fault reason here is a resource message
                    // about the user GUID rather than the exception text.
                    throw new FaultException<InvalidSAMAccountName>(
                        new InvalidSAMAccountName { SAMAccountName = Resource.SAMAccountNameArgument, Message = invSamAccNameExec.Message },
                        Resource.InvalidInvitationUserGUID);
                }
                catch (ArgumentException argExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: ArgumentException Exception - {0}", argExec.Message));
                    throw new FaultException<InvalidArgument>(
                        new InvalidArgument { ArgumentName = argExec.ParamName, Message = argExec.Message },
                        argExec.Message);
                }
                catch (AccessDeniedException accDeniedExec)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: AccessDeniedException Exception - {0}", accDeniedExec.Message));
                    throw new FaultException<AccessDenied>(
                        new AccessDenied { Message = Resource.AccessDenied },
                        Resource.AccessDenied);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: Exception - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // Queries with both the group GUID and the user ID, the same values that were
                    // validated above.
                    InvitationProgress progress = storageInvitationObj.GetInvitationProgress(invitationGroupGuid, userID);
                    LogInvitationProgress(progress);
                    return progress;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetInvitationProgress: Exception while getting invitation progress - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }
            finally
            {
                // Disposed in the reverse order of creation; each null check covers a constructor
                // failure partway through.
                if (userBizObject != null)
                {
                    userBizObject.Dispose();
                }
                if (storageInvitationObj != null)
                {
                    storageInvitationObj.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Writes invitation ID, account name and score at verbose level. A null progress throws
        /// inside the try and is swallowed.
        /// </summary>
        public void LogInvitationProgress(InvitationProgress progress)
        {
            try
            {
                Logger.Instance.Verbose("InvitationServiceManager - LogInvitationProgress: InvitationID: {0}, SAMAccountName: {1}, UserScore: {2}", progress.InvitationID, progress.SAMAccountName, progress.UserScore);
            }
            catch
            {
                // Eat the Exception
            }
        }

        /// <summary>
        /// A null array is skipped outright. A null entry throws, which ends the loop and is
        /// swallowed.
        /// </summary>
        public void LogAllInvitationProgress(InvitationProgress[] allProgress)
        {
            try
            {
                if (allProgress != null)
                {
                    foreach(InvitationProgress progress in allProgress)
                    {
                        Logger.Instance.Verbose("InvitationServiceManager - LogInvitationProgress: InvitationID: {0}, SAMAccountName: {1}, UserScore: {2}", progress.InvitationID, progress.SAMAccountName, progress.UserScore);
                    }
                }
            }
            catch
            {
                // Eat the Exception
            }
        }

        /// <summary>
        /// Has no argument validation step, so whatever the storage object throws for the array,
        /// including argument errors, reaches the client as an UnhandledException fault.
        /// </summary>
        public InvitationProgress[] GetAllInvitationProgress(InvitationInfo[] invitationInfos)
        {
            Logger.Instance.WriteLoggedInUserIdentity();
            // Logged before authorization. A null array throws inside LogInvitations and is
            // swallowed there.
            LogInvitations(invitationInfos);

            Authorizer authorizer = new Authorizer(ServiceSecurityContext.Current.WindowsIdentity);
            if (!authorizer.IsAdminUser() && !authorizer.IsPowerUser())
            {
                Logger.Instance.Verbose(string.Format("InvitationServiceManager - GetAllInvitationProgress: Access is denied"));
                throw new FaultException<AccessDenied>(new AccessDenied(), Resource.AccessDenied);
            }

            RAMStorageInvitationBizObject storageInvitationObj = null;
            RAMUserBizObject userBizObject = null;

            try
            {
                try
                {
                    storageInvitationObj = new RAMStorageInvitationBizObject();
                    userBizObject = new RAMUserBizObject();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetAllInvitationProgress: Exception in creating Business object - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }

                try
                {
                    // Returns the storage object's array directly; nothing here logs or filters
                    // it.
                    return storageInvitationObj.GetAllInvitationProgress(invitationInfos);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(string.Format("InvitationServiceManager - GetAllInvitationProgress: Exception while getting invitation progress - {0}", ex.Message));
                    throw new FaultException<UnhandledException>(new UnhandledException { ExceptionMessage = ex.Message, StackTrace = ex.StackTrace });
                }
            }
            finally
            {
                // Both objects are disposed whether the lookup returned or faulted.
                if (userBizObject != null)
                {
                    userBizObject.Dispose();
                }
                if (storageInvitationObj != null)
                {
                    storageInvitationObj.Dispose();
                }
            }
        }
    }
}
