namespace StressTesterCommon
{
    public enum MessageTypes
    {
        /// <summary>
        /// Values are sent between client and server, so changing a number breaks peers built with
        /// the old value.
        /// </summary>
        ClientProvideIdData = 1,    // Clients provides server an ID, this is the first thing a client do after connecting to a server.

        ServerMessage = 2,          // Server send information to the client using this type

        TestConfiguration = 3,      // Server uses this type to send the test configuration to the clients.

        TestConnection = 4,         // Server uses this type to instruct the client to check if they can connect to the endpoint

        TestConfigurationOk = 5,    // Client send this to the server if they got the test configuration without problems

        TestConfigurationFailed = 6, // Client send this to server if they could not get the test configuration

        /// <summary>
        /// Sent in reply to TestConnection; TestConnectionFailed is the negative reply.
        /// </summary>
        TestConnectionOk      = 7,    // Clients respond with TestConnectionOk if they could connect to a cube or DB, 

        TestConnectionFailed = 8,     // Client send this to server if they could not test connection
        
        ExecuteTest = 9,            // Server instructs client to start executing a test/query

        /// <summary>
        /// Sent once per executed query, carrying timing and error details.
        /// </summary>
        QueryResult = 10,           // Client sends QueryResult back to server


        TestCompleted = 11,          // Client sends this at the end of test

        ClientDisconnect = 12,       // Client sends this to server prior to closing the socket

        ClientAbortTest = 13,        // Client sends this to server when it fails to run the test.

        HeartBeat = 14,               // Clients send this periodically so the server knows which are alive

        ClientTestStarted=15,        // Client sends this to server once it has connected to the target and starts the test threads

        Abort = 16,                  // Server instructs client to abort the running test

        Disconnect = 17              // Server instructs client to disconnect
    }

   
}
