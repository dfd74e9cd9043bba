// Part of the stand-in for the company's shared LANTEVIA.Libraries, written from what the service layer calls.
using System;

namespace LANTEVIA.Libraries.Messages
{
    /// <summary>
    /// One error carried by a result: its text and, where there was one, the exception behind it.
    /// </summary>
    public class ErrorMessage
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }

        public ErrorMessage(string message, Exception exception = null)
        {
            Message = message;
            Exception = exception;
        }
    }
}
