/*
 * Two read-only result structs pair an XmlHelperState with error text, and the generic one also
 * carries a data value; only the OK state counts as success.
 */
namespace SelbeVio.Dashboard.Core.Helpers
{
    /// <summary>
    /// A success or error without output value.
    /// </summary>
    public struct XmlHelperResult
    {
        public readonly XmlHelperState State;
        public readonly string ErrorMsg;

        public XmlHelperResult(XmlHelperState state, string errorMsg)
        {
            this.State = state;
            this.ErrorMsg = errorMsg;
        }

        /// <summary>
        /// Any state other than OK counts as failure, so Successful and Failed are always
        /// opposites.
        /// </summary>
        public bool Successful
            => State == XmlHelperState.OK;
        public bool Failed
            => State != XmlHelperState.OK;
    }
    /// <summary>
    /// A success or error with output value.
    /// </summary>
    public struct XmlHelperResult<TData>
    {
        public readonly XmlHelperState State;
        public readonly string ErrorMsg;
        /// <summary>
        /// Data is stored exactly as passed, whatever the state, so a failed result may still hold
        /// a value.
        /// </summary>
        public readonly TData Data;

        public XmlHelperResult(XmlHelperState state, string errorMsg, TData data)
        {
            this.State = state;
            this.ErrorMsg = errorMsg;
            this.Data = data;
        }

        public bool Successful
            => State == XmlHelperState.OK;
        public bool Failed
            => State != XmlHelperState.OK;
    }
}
