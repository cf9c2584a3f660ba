/*
 * Holds one decoded protocol frame as three independent settable values with no checks between
 * them, so setting Message leaves Length as it was.
 */
namespace StressTesterCommon
{
    /// <summary>
    ///     One frame of the client-server protocol: [Int32 length][Int32 MessageTypes][ASCII body].
    /// </summary>
    public class TCPMessage
    {
        #region Fields

        /// <summary>
        /// TCPWriter sends the body's ASCII byte count in this slot, which for ASCII text equals
        /// the string's length, e.g. 5 for "hello".
        /// </summary>
        private int _Length;

        private MessageTypes _MessageType;

        private string _Message = "";

        #endregion

        #region Public Members

        public int Length
        {
            get
            {
                return _Length;
            }
            set
            {
                _Length = value;
            }
        }

        public MessageTypes MessageType
        {
            get
            {
                return _MessageType;
            }
            set
            {
                _MessageType = value;
            }
        }

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
            }
        }

        #endregion
    }
}
