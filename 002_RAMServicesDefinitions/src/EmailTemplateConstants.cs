/*
 * Holds relative paths to the HTML and text invitation email templates and the names of the two
 * email service types.
 */
namespace RAMServices.Definitions
{
    public class EmailTemplateConstants
    {
        public const string TEMPLATE_DIR = "Templates\\Email\\";
        public const string HTML_INVITATION_TEMPLATE = "\\HTML\\AMInvitationEmailTemplate.htm";
        public const string TEXT_INVITATION_TEMPLATE = "\\Text\\AMInvitationEmailTemplate.txt";
        public const string EMAIL_SERVICE_TYPE_SMTP = "SMTP";
        public const string EMAIL_SERVICE_TYPE_EXCHANGE = "EXCHANGE";
    }
}
