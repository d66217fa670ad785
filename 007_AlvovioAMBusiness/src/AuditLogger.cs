/*
 * Writes audit entries to SQL Server through the RAM.QueueAuditLogToInsert stored procedure,
 * tagged with the current user's SID, a UTC timestamp and the client's IP address. The
 * three-argument Append finds that address itself, first from the ASP.NET request, then from the
 * WCF incoming message, and passes it to the four-argument Append, which validates input, shortens
 * and HTML-escapes the comments and runs the procedure. Failures in the four-argument overload are
 * logged and rethrown, so callers see them.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Business.AMAssetSystem;
using System.Security.Principal;
using RAMServices.Client;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    public class AuditLogger
    {
        public static bool Append(String Category, String LogEvent, String Comments, String ipAddress)
        {
            try
            {
                if (String.IsNullOrEmpty(Category))
                {
                    throw new ArgumentNullException("Category cannot be null");
                }

                if (String.IsNullOrEmpty(LogEvent))
                {
                    throw new ArgumentNullException("LogEvent cannot be null");
                }

                // An empty address is rejected here, so a three-argument call that found no
                // address ends in this exception.
                if (String.IsNullOrEmpty(ipAddress)) 
                {
                    throw new ArgumentNullException("IpAddress cannot be null");
                }

                if (String.IsNullOrEmpty(Comments))
                {
                    Comments = String.Empty;
                }
                else if (Comments.Trim().Length > 255)
                {
                    // Trimming happens only on this branch, so shorter comments keep their
                    // surrounding whitespace; a 300-character comment is cut to its first 255
                    // characters.
                    Comments = Comments.Trim().Substring(0, 255);
                }

                String userSID = Alvovio.AM.Util.AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

                // Escaping runs after the length cut, so the stored text can exceed 255
                // characters: 255 characters holding one & grow to 259.
                Comments = Comments.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");

                if (String.IsNullOrEmpty(userSID))
                {
                    throw new NoNullAllowedException("User is not invalid");
                }

                using (var sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand command
                        = SQLHelper.GetCommand("RAM.QueueAuditLogToInsert", sqlConnection.Connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@UserSID", userSID);
                        command.Parameters.AddWithValue("@Category", Category);
                        command.Parameters.AddWithValue("@LogEvent", LogEvent);
                        command.Parameters.AddWithValue("@Comments", Comments);
                        command.Parameters.AddWithValue("@CreatedDate", DateTime.UtcNow);
                        command.Parameters.AddWithValue("@IPAddress", ipAddress);

                        // Captures the procedure's RETURN value; a result above zero makes Append
                        // return true, and zero or a negative value returns false.
                        SqlParameter retParam = new SqlParameter("@Return_Value", DbType.Int32);
                        retParam.Direction = ParameterDirection.ReturnValue;
                        command.Parameters.Add(retParam);
                        command.ExecuteNonQuery();

                        int ret = Int32.Parse(command.Parameters["@Return_Value"].Value.ToString());
                        return (ret > 0 ? true : false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // Validation errors thrown above are also logged and rethrown here.
                throw;
            }
        }

        /// <summary>
        /// Returns the ASP.NET request's host address, or an empty string outside an HTTP request.
        /// </summary>
        private static string GetHTTPContextClientIPAddress()
        {
            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                return HttpContext.Current.Request.UserHostAddress;
            }
            else 
            {
                return String.Empty;
            }
        }

        private static string GetServiceContextClientIPAddress()
        {
            if (OperationContext.Current != null && OperationContext.Current.IncomingMessageProperties != null)
            {
                MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
                // The as-cast yields null when the message has no remote endpoint property, which
                // the next check covers.
                RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                // endpoint is not null when the client access webservice through http request.
                if (endpoint != null)
                {
                    return endpoint.Address;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Prefers the ASP.NET address and falls back to the WCF remote endpoint only when that is
        /// empty.
        /// </summary>
        private static string GetClientIPAddress()
        {
            string clientAddress = GetHTTPContextClientIPAddress();

            if (!String.IsNullOrEmpty(clientAddress))
            {
                return clientAddress;
            }

            return GetServiceContextClientIPAddress();
        }
        

        public static bool Append(String Category, String LogEvent, String Comments)
        {
            String clientAddress = String.Empty;

            try
            {
                clientAddress = GetClientIPAddress();
                if (String.IsNullOrEmpty(clientAddress))
                {
                    // Turns a null result into an empty string for the checks that follow.
                    clientAddress = String.Empty;
                    Logger.Instance.Error("Cannot get clinet IP address, failed to put audit log");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, string.Format("Httpcontext retrieve ipAddress failed"));
            }

            if (String.IsNullOrEmpty(clientAddress))
            {
                try
                {
                    // Outside a WCF call OperationContext.Current is null, so this lookup throws
                    // and the catch below logs it, leaving the address empty.
                    OperationContext context = OperationContext.Current;
                    MessageProperties properties = context.IncomingMessageProperties;
                    RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

                    clientAddress = endpoint.Address;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex, string.Format("ServiceModel OperationContext retrieve ipAddress failed"));
                }
            }

            return AuditLogger.Append(Category, LogEvent, Comments, clientAddress);
        }
    }
}
