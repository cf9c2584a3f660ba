/*
 * Checks the framing of TCPWriter and TCPReader over a real loopback socket pair. A frame written
 * by the writer must be read back whole, and a stream that ends partway through a frame must make
 * the reader throw.
 */
namespace StressTester.Tests
{
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using StressTesterCommon;
    using Xunit;

    public class TCPMessageTests
    {
        private static void Connect(out TcpClient Sender, out TcpClient Receiver)
        {
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Sender = new TcpClient("127.0.0.1", ((IPEndPoint)Listener.LocalEndpoint).Port);
            Receiver = Listener.AcceptTcpClient();
            // Stopping the listener only ends accepting; the two clients that are already
            // connected stay open.
            Listener.Stop();
        }

        [Fact]
        public void ReaderReadsTheWritersFrame()
        {
            TcpClient Sender, Receiver;
            Connect(out Sender, out Receiver);
            var Sent = new QueryResult { ClientId = System.Guid.NewGuid(), QueryName = "First", QueryText = "SELECT 1", Duration = 12, ExecuteStatus = QueryExecuteStatus.QuerySucceeded };

            TCPWriter.WriteMessageToStream(Sender.GetStream(), MessageTypes.QueryResult, Sent.ToString());
            TCPMessage Message = TCPReader.ReadMessageFromStream(Receiver.GetStream());

            Assert.Equal(MessageTypes.QueryResult, Message.MessageType);
            // Length counts the characters of the serialized result that was sent.
            Assert.Equal(Sent.ToString().Length, Message.Length);
            var Received = new QueryResult();
            Received.LoadFromXMLString(Message.Message);
            // Comparing the serialized strings checks the whole round trip at once rather than
            // field by field.
            Assert.Equal(Sent.ToString(), Received.ToString());
        }

        [Fact]
        public void ReaderThrowsWhenThePeerClosesInAHeader()
        {
            TcpClient Sender, Receiver;
            Connect(out Sender, out Receiver);

            Sender.GetStream().Write(new byte[] { 5, 0, 0, 0, 2, 0 }, 0, 6);
            // Closing after these six bytes ends the stream before the reader has a whole header,
            // so the reader must throw EndOfStreamException rather than return a partial message.
            Sender.Close();

            Assert.Throws<EndOfStreamException>(() => TCPReader.ReadMessageFromStream(Receiver.GetStream()));
        }
    }
}
