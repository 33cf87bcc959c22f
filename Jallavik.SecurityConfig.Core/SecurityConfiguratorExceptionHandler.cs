namespace Jallavik.SecurityConfig.Core
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Common Exception Handling
    /// </summary>
    public static class SecurityConfiguratorExceptionHandler
    {
        /// <summary>
        /// Handle exception that could be thrown so that relevant messages are displayed.
        /// </summary>
        /// <param name="ex">Exception thrown</param>
        public static void HandleException(Exception ex)
        {
            // The match is case-insensitive and looks anywhere in the message. Only this message
            // text, not the exception type, decides whether the administrator hint is shown.
            if (ex != null && !string.IsNullOrEmpty(ex.Message) &&
                ex.Message.ToLower().IndexOf("access is denied") > -1)
            {
                MessageBox.Show(ex.Message + "\r\nThe operation did not succeed.\r\n\r\n" +
                                    "Please close the Security Configurator, run it as an Administrator and retry the operation.");
            }
            else if (ex != null)
            {
                // Any other exception shows its full ToString, including the stack trace. A null
                // exception shows nothing.
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
