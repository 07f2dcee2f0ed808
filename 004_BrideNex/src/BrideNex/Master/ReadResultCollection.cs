/*
 * Holds one read result per request key for a build of ReadRequestCollection, which clears and
 * refills it through the live dictionary. Callers look up results by key or take a snapshot of all
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrideNex.Master
{
    /// <summary>
    /// 
    /// Encapsulates the result of read operation 
    /// for the requested items. It has the method GetReadItemResult(key)
    /// using which you can read the read result of the 
    /// requested item.
    /// 
    /// </summary>
    public class ReadResultCollection : Core.OperationResult
    {
        #region Private attributes

        /// <summary>
        /// Keyed by each request's RequestKey. AddResult throws on a repeated key, so the builder
        /// clears the dictionary before refilling it.
        /// </summary>
        private Dictionary<string, Core.ReadResult> _Resultset = new Dictionary<string, Core.ReadResult>();
        private bool isOptimize;

        #endregion Private attributes

        /// <summary>
        /// Gives the type name alone, or followed by " : " and ErrorDetail when ErrorDetail is set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(this.ErrorDetail))
            {
                sb.Append(this.GetType().ToString());
                sb.Append(" : ");
                sb.Append(this.ErrorDetail);
            }
            else
            {
                sb.Append(this.GetType().ToString());
            }

            return sb.ToString();
        }

        #region Public Methods

        /// <summary>
        /// Returns the stored result for Key with IsAvailable true. For an unknown key it returns a
        /// new empty ReadResult and IsAvailable false, not null. A null Key throws from the
        /// dictionary lookup.
        /// </summary>
        public Core.ReadResult GetReadItemResult(string Key,out bool IsAvailable)
        {
            Core.ReadResult readResult = new Core.ReadResult();
            if (this._Resultset.ContainsKey(Key))
            {
                readResult = this._Resultset[Key];
                IsAvailable = true;        
            }
            else {
                IsAvailable = false;
            }
            return readResult;
        }

        public Core.ReadResult[] GetReadItemResult()
        {
            var results = new Core.ReadResult[_Resultset.Values.Count];
            _Resultset.Values.CopyTo(results, 0);
            return results;
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Creates a result from the request, with the request's text as its initial ErrorDetail.
        /// </summary>
        internal void AddResult(Core.ReadRequest Request_Item)
        {
            Core.ReadResult readResult = new Core.ReadResult(Request_Item);
            readResult.ErrorDetail = Request_Item.ToString();
            _Resultset.Add(readResult.RequestKey, readResult);
        }

        /// <summary>
        /// Hands out the dictionary itself, so a caller's changes, such as Clear, act on this
        /// collection.
        /// </summary>
        internal Dictionary<string, Core.ReadResult> GetResultDictionary() { 
            return _Resultset; 
        }

        internal void SetResultDictionary(Dictionary<string, Core.ReadResult> resultset)
        {
            _Resultset = resultset;
        }

        #endregion Internal Methods

        #region Public properties

        public bool IsOptimize
        {
            get { return isOptimize; }
        }

        #endregion Public properties
    }
}
