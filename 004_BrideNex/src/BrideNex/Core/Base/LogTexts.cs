namespace BrideNex.Core.Base
{
    /// <summary>
    /// Ids of the fixed texts the listeners write to their log.
    /// </summary>
    internal enum eLogTextIDs
    {
        INFORMATION001,
        INFORMATION002,
        INFORMATION003,
        INFORMATION004,
        INFORMATION005,
        ERROR003,
        ERROR004
    }

    /// <summary>
    /// Log texts of the listeners, looked up by id.
    /// </summary>
    internal static class sLogTexts
    {
        /// <summary>
        /// Any id without a case returns its enum name, so a new id still logs something readable.
        /// </summary>
        internal static string GetText(eLogTextIDs id)
        {
            switch (id)
            {
                case eLogTextIDs.INFORMATION001:
                    return "Listener opened.";
                case eLogTextIDs.INFORMATION002:
                    return "Listener closed.";
                case eLogTextIDs.INFORMATION003:
                    return "<--- Frame received.";
                case eLogTextIDs.INFORMATION004:
                    return "---> Reply sent.";
                case eLogTextIDs.INFORMATION005:
                    // Ends in ": " because a value is appended to this text.
                    return "Client connected: ";
                case eLogTextIDs.ERROR003:
                    return "CRC error in received frame.";
                case eLogTextIDs.ERROR004:
                    return "Unknown frame length, function code not supported.";
                default:
                    return id.ToString();
            }
        }
    }
}
