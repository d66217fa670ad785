/*
 * Static helpers that map backend records (XMLQType, XMLRType, InvitationReturnInfo,
 * InvitationDetails) onto service data contracts. Each array overload allocates a result of the
 * same length and fills it by index from the single-item overload, so output order matches input
 * order. Invitation creation expands one request into one NewInvitationType per entry in UserData,
 * copying the shared settings onto each and resolving user names through the RAMUserBizObject the
 * caller passes in. Progress conversion from XMLRType opens and disposes its own RAMUserBizObject
 * on every call to look up the account name, while the InvitationDetails variant takes the name
 * already stored on the details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RAMServices.Definitions;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Buisness;
using Core.FrameWork.Objects.Properties;
using RAMServices;
using System.Xml;

namespace RAM.IntegrationServices.Common
{
    public static class TypeConverter
    {
        /// <summary>
        /// The GUID is turned into its string form because the contract's ID is a string.
        /// </summary>
        public static QuestionnaireInfo GetQuestionnaireInfoFromXMLQType(XMLQType xmlQType)
        {
            return new QuestionnaireInfo
            {
                ID = xmlQType.QuestionnaireGUID.ToString(),
                Name =  xmlQType.QuestionnaireName,
        };
        }
        /// <summary>
        /// An empty array gives an empty array; a null array throws when Length is read.
        /// </summary>
        public static QuestionnaireInfo[] GetQuestionnaireInfoFromXMLQType(XMLQType[] xmlQTypes)
        {
            QuestionnaireInfo[] result = new QuestionnaireInfo[xmlQTypes.Length];
            for (int i = 0; i < xmlQTypes.Length; i++)
            {
                XMLQType qType = xmlQTypes[i];
                QuestionnaireInfo info = GetQuestionnaireInfoFromXMLQType(qType);
                result[i] = info;
            }

            return result;
        }
        /// <summary>
        /// Entry i of request.UserData becomes invitation i of the result. QuestionnaireID and each
        /// UserID must parse as GUIDs, or the Guid constructor throws and no result is returned.
        /// The caller owns userBizObject, and this method does not dispose it.
        /// </summary>
        public static NewInvitationType[] GetInvitationsToSendFromCreationRequest(this InvitationCreationRequest request, RAMUserBizObject userBizObject)
        {
            NewInvitationType[] result = new NewInvitationType[request.UserData.Length];
            for (int i = 0; i < request.UserData.Length; i++)
            {
                NewInvitationType curInv = new NewInvitationType();

                // Set the invitation level properties
                curInv.Comment = request.Comment;
                curInv.Expiration = request.ExpiryDate;
                curInv.InvitationName = request.InvitationName;
                curInv.NumOfChancesLeft = request.NumOfChances;
                curInv.NumOfQuestionsPerPage = request.NumberOfQuestionPerPage;
                curInv.PassingPercent = request.PassingPercent;
				curInv.QuestionnaireGUID = new Guid(request.QuestionnaireID);
                curInv.SendNotications = request.SendNotifications;
                curInv.OcilId = request.OcilId;
                curInv.CanDelegate = request.CanDelegate;
                curInv.Status = request.Status;
                // Allowed chances are one more than the chances left, so NumOfChances 2 gives
                // TotalAllowedChances 3.
                curInv.TotalAllowedChances = curInv.NumOfChancesLeft + 1;
                // Set the per user level properties
                UserData userData = request.UserData[i];
                curInv.Username = userBizObject.GetUserName(new Guid(userData.UserID));

                // If the user has neither properties nor assets, this stays null and PropertyXML
                // is never set.
                PropertyStringCollection propertyStringCollection = null;

                bool hasProperties = false;
                bool hasAssets = false;

                if (userData.Properties != null && userData.Properties.Count() > 0)
                {
                    hasProperties = true;
                    propertyStringCollection = new PropertyStringCollection("Hidden");
                    foreach (KeyValuePair<string, string> keyValue in userData.Properties)
                    {
                        propertyStringCollection.Add(keyValue.Key, keyValue.Value);
                    }
                }

                if (userData.Assets != null && userData.Assets.Count() > 0)
                {
                    hasAssets = true;
                    // A collection is created here only when the properties branch did not create
                    // one, so asset properties are appended after the key/value pairs instead of
                    // replacing them.
                    if (!hasProperties)
                    {
                        propertyStringCollection = new PropertyStringCollection("Hidden");
                    }
                    foreach (CCSAssetInfo asset in userData.Assets)
                    {
                        // Each asset can add several PropertyString entries, and all of them go
                        // into the same collection.
                        PropertyString[] properties = CCSAssetHelper.GetAssetProperties(asset);
                        foreach (PropertyString curProperty in properties)
                        {
                            propertyStringCollection.Add(curProperty);
                        }
                    }
                }
                // Either flag being true means one of the branches above created the collection,
                // so it is not null here.
                if(hasProperties || hasAssets)
                {
                    // The collection is serialized into a new XmlDocument, and only the resulting
                    // XML string is stored on the invitation.
                    curInv.PropertyXML = propertyStringCollection.ToXML(new XmlDocument(), true, false, false).OuterXml;
                }
                result[i] = curInv;
            }

            return result;
        }
		
		/// <summary>
		/// Only the user, group and invitation IDs are copied; any other InvitationInfo fields keep
		/// their defaults.
		/// </summary>
		public static InvitationInfo[] GetInvitationsInfo(this InvitationReturnInfo[] invs)
		{
			InvitationInfo[] result = new InvitationInfo[invs.Length];
			
			for(int i = 0; i < invs.Length; i++)
			{
				InvitationInfo invInfo = new InvitationInfo();
				
				InvitationReturnInfo invReturnInfo = invs[i];

				invInfo.AccountID = invReturnInfo.UserGUID;
				invInfo.InvitationGroupID = invReturnInfo.InvitationGroupGUID;
				invInfo.InvitationID = invReturnInfo.InvititationGUID;

				result[i] = invInfo;
			}

			return result;
		}

        /// <summary>
        /// The fields are copied from the XMLRType first, and then the account name is looked up by
        /// UserGUID.
        /// </summary>
        public static InvitationProgress GetInvitationProgressFromXMLRType(this XMLRType xmlr)
        {
            InvitationProgress invProg = new InvitationProgress()
                {
                   AnsweredCount = xmlr.AnsweredCount, 
                   AnsweredPercentage =  xmlr.AnsweredPercentage,
                   CreatedDate = xmlr.CreatedDate, 
                   InvitationID = xmlr.InvititationGUID, 
                   IsSubmitted = xmlr.IsSubmitted, 
                   ModifiedDate = xmlr.ModifiedDate, 
                   NumOfChancesLeft = xmlr.NumOfChancesLeft,
                   PassingPercent = xmlr.PassingPercent, 
                   QuestionCount = xmlr.QuestionCount, 
                   QuestionnaireID = xmlr.QuestionnaireGUID.ToString(),
                   UserScore = xmlr.UserScore
                };

            // Starting as null lets the finally block skip Dispose if the constructor threw; if
            // GetUserAccount throws, the object is still disposed before the exception propagates.
            RAMUserBizObject userBizObject = null;
            try
            {
                userBizObject = new RAMUserBizObject();
                UserAccountType userAccount = userBizObject.GetUserAccount(xmlr.UserGUID);
                invProg.SAMAccountName = userAccount.Username;
            }
            finally
            {
                if (userBizObject != null)
                {
                    userBizObject.Dispose();
                }
            }
            return invProg;
        }

        /// <summary>
        /// This does no lookup of its own; the account name comes from UserName, and every other
        /// value comes from XMLRInfo.
        /// </summary>
        public static InvitationProgress GetAllInvitationProgressFromInvitationDetails(this InvitationDetails invDetails)
        {
            InvitationProgress invProg = new InvitationProgress()
            {
                AnsweredCount = invDetails.XMLRInfo.AnsweredCount,
                AnsweredPercentage = invDetails.XMLRInfo.AnsweredPercentage,
                CreatedDate = invDetails.XMLRInfo.CreatedDate,
                InvitationID = invDetails.XMLRInfo.InvititationGUID,
                IsSubmitted = invDetails.XMLRInfo.IsSubmitted,
                ModifiedDate = invDetails.XMLRInfo.ModifiedDate,
                NumOfChancesLeft = invDetails.XMLRInfo.NumOfChancesLeft,
                PassingPercent = invDetails.XMLRInfo.PassingPercent,
                QuestionCount = invDetails.XMLRInfo.QuestionCount,
                QuestionnaireID = invDetails.XMLRInfo.QuestionnaireGUID.ToString(),
                UserScore = invDetails.XMLRInfo.UserScore,
                SAMAccountName = invDetails.UserName,
            };
            return invProg;
        }

        public static InvitationProgress[] GetAllInvitationProgressFromInvitationDetails(this InvitationDetails[] invDetails)
        {
            InvitationProgress[] result = new InvitationProgress[invDetails.Length];
            for (int i = 0; i < invDetails.Length; i++)
            {
                InvitationDetails curInv = invDetails[i];

                result[i] = TypeConverter.GetAllInvitationProgressFromInvitationDetails(curInv);
            }

            return result;
        }

    }
}
