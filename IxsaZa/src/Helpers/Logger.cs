using System;

namespace IxsaZa.Helpers
{
    public static class Logger
    {
        /// <summary>
        /// The message of the innermost exception, which names the real cause of a wrapped failure.
        /// </summary>
        public static string GetInnerMessage(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex.Message;
        }
    }
}
