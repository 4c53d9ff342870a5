using System;

namespace ElraTia.Droid.Clients
{
    /// <summary>
    /// A failed or cancelled resumable upload call. StatusCode is the HTTP status the server gave,
    /// or 0 when no answer came (no connection, or the upload was cancelled).
    /// </summary>
    public class TusException : Exception
    {
        public int StatusCode { get; private set; }

        public TusException(string message, int statusCode, Exception innerException = null) : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
