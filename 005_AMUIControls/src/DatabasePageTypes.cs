using System;

namespace AM.UI.Controls
{
    /// <summary>How the page's SQL Server login is made; the name is what the setup stores.</summary>
    public enum Authentication
    {
        WindowsAuthentication,
        SqlServerAuthentication
    }

    /// <summary>The account the page was filled in for.</summary>
    public class User
    {
    }

    /// <summary>The port typed with the server is not a number.</summary>
    public class InvalidPortNumberException : Exception
    {
        public InvalidPortNumberException(string message)
            : base(message)
        {
        }
    }
}
