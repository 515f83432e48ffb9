/*
 * Pairs a PCAN message with its timestamp and renders the message as text.
 */
using Peak.Can.Basic;

namespace Dorlarel.Communication.CAN
{
    public class TPCANDATA
    {
        public TPCANMsg CANMsg;
        public TPCANTimestamp CANTimeStamp;
        public override string ToString()
        {
            string result = "ID: " + CANMsg.ID.ToString("X4") + " TYPE: " + CANMsg.MSGTYPE.ToString("X") + " LEN:" + CANMsg.LEN.ToString() + " DATA:";
            // Prints only the first LEN bytes as two-digit hex, so bytes 10 and 255 show as 0A FF.
            for (int j = 0; j < CANMsg.LEN; j++)
                result += " " + CANMsg.DATA[j].ToString("X2");

            return result;
        }
    }
}
