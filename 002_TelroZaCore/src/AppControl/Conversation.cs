/*
 * Holds a request code, its expected response code, and flags marking the request sent and the
 * response received.
 */
namespace TelroZa.Core.AppControl
{
    public class Conversation
    {
        public int RequestCode;
        public int ResponseCode;
        public bool RequestSent;
        public bool ResponseReceived;

        public Conversation(int requestcode, int responsecode)
        {
            RequestCode = requestcode;
            ResponseCode = responsecode;
        }
    }
}
