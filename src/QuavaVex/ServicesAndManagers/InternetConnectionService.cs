namespace QuavaVex.ServicesAndManagers
{
    using System;
    using System.Net;

    using QuavaVex.Services.SoftwareUpdate;

    /// <summary>
    /// Tells whether the update server can be reached.
    /// </summary>
    public static class InternetConnectionService
    {
        /// <summary>
        /// The getter blocks its caller for up to 3 seconds.
        /// </summary>
        private const int TimeoutMs = 3000;

        /// <summary>
        /// True when the update server answers, whatever the answer.
        /// </summary>
        public static bool IsConnectedToInternet
        {
            get
            {
                try
                {
                    var request = WebRequest.Create(SoftwareUpdateService.DOWNLOAD_URL_BASE);
                    // HEAD asks for headers only, so no body is downloaded.
                    request.Method = "HEAD";
                    request.Timeout = TimeoutMs;
                    using (request.GetResponse())
                    {
                        return true;
                    }
                }
                catch (WebException e) when (e.Response != null)
                {
                    // An HTTP error status still proves the server was reached. The error response
                    // is closed to release its connection.
                    e.Response.Close();
                    return true;
                }
                catch (Exception)
                {
                    // Timeouts, name resolution failures and anything else thrown count as
                    // offline.
                    return false;
                }
            }
        }
    }
}
