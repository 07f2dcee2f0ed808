namespace BrideNex.Core {
    /// <summary>
    /// Class to receive information from a request to connect.
    /// </summary>
    public class ConnectResult : OperationResult {

        #region Constructor

        /// <summary>
        /// Constructor, usually internal used.
        /// </summary>
        public ConnectResult() : base() {

        }

        #endregion
    }
}
