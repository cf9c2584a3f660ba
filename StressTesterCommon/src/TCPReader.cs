/*
 * Reads one framed message from a network stream: a 4-byte length, a 4-byte message type, then
 * that many bytes of ASCII text. Each part is read in a loop because Read may return fewer bytes
 * than asked. A return of 0 means the stream closed mid-message, which throws
 * EndOfStreamException.
 */
namespace StressTesterCommon
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;

    #endregion

    public class TCPReader
    {
        #region Public Members

        public static TCPMessage ReadMessageFromStream(NetworkStream Stream)
        {
            var Message = new TCPMessage();

            var ByteData = new byte[4];
            var readSize = 4;
            var bytesReadTotal = 0;
            while (bytesReadTotal < readSize)
            {
                var bytesRead = Stream.Read(ByteData, bytesReadTotal, ByteData.Length - bytesReadTotal);
                if (bytesRead == 0)
                {
                    throw new EndOfStreamException();
                }
                bytesReadTotal += bytesRead;
            }
            // BitConverter uses the machine's byte order, so the sender must write the integers in
            // the same order.
            Message.Length = BitConverter.ToInt32(ByteData, 0);

            ByteData = new byte[4];
            readSize = 4;
            bytesReadTotal = 0;
            while (bytesReadTotal < readSize)
            {
                var bytesRead = Stream.Read(ByteData, bytesReadTotal, ByteData.Length - bytesReadTotal);
                if (bytesRead == 0)
                {
                    throw new EndOfStreamException();
                }
                bytesReadTotal += bytesRead;
            }
            Message.MessageType = (MessageTypes)BitConverter.ToInt32(ByteData, 0);

            if (Message.Length < 0)
            {
                throw new InvalidDataException("Message length is negative.");
            }

            bytesReadTotal = 0;
            // The buffer is capped at 8192 bytes, so a length of 20000 is read in chunks of 8192,
            // 8192 and 3616. A length of 0 makes an empty buffer, skips the loop and yields an
            // empty string.
            ByteData = new byte[Math.Min(Message.Length, 8192)];

            using (var Body = new MemoryStream())
            {
                while (bytesReadTotal < Message.Length)
                {
                    var bytesRead = Stream.Read(ByteData, 0, Math.Min(ByteData.Length, Message.Length - bytesReadTotal));
                    if (bytesRead == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    Body.Write(ByteData, 0, bytesRead);
                    bytesReadTotal += bytesRead;
                }
                // ASCII decoding turns any byte above 127 into a question mark.
                Message.Message = Encoding.ASCII.GetString(Body.ToArray());
            }

            return Message;

        }

        #endregion
    }
}
