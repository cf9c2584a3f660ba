namespace StressTesterCommon
{
    #region Using Directives

    using System;
    using System.Net.Sockets;
    using System.Text;

    #endregion

    public class TCPWriter
    {
        #region Public Members

        /// <summary>
        ///     Writes one frame that TCPReader reads: [Int32 length][Int32 MessageTypes][ASCII body],
        ///     the length being the body's byte count. The frame goes out in a single write.
        /// </summary>
        public static void WriteMessageToStream(NetworkStream Stream, MessageTypes MessageType, string Message)
        {
            var Body = Encoding.ASCII.GetBytes(Message);
            var ByteData = new byte[8 + Body.Length];

            BitConverter.GetBytes(Body.Length).CopyTo(ByteData, 0);
            BitConverter.GetBytes((int)MessageType).CopyTo(ByteData, 4);
            Body.CopyTo(ByteData, 8);
            Stream.Write(ByteData, 0, ByteData.Length);
        }

        #endregion
    }
}
