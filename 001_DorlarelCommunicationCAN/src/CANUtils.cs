using Peak.Can.Basic;

namespace Dorlarel.Communication.CAN
{
    public class CANUtils
    {
        public static TPCANBaudrate DISToPCANBaudrate(object baudrate)
        {
            if (baudrate is Shared.DISBaudrate disB)
            {
                switch (disB)
                {
                    case Shared.DISBaudrate.m01: return TPCANBaudrate.PCAN_BAUD_1M;
                    case Shared.DISBaudrate.k800: return TPCANBaudrate.PCAN_BAUD_800K;
                    case Shared.DISBaudrate.k500: return TPCANBaudrate.PCAN_BAUD_500K;
                    case Shared.DISBaudrate.k250: return TPCANBaudrate.PCAN_BAUD_250K;
                    case Shared.DISBaudrate.k125: return TPCANBaudrate.PCAN_BAUD_125K;
                    case Shared.DISBaudrate.k100: return TPCANBaudrate.PCAN_BAUD_100K;
                    case Shared.DISBaudrate.k50: return TPCANBaudrate.PCAN_BAUD_50K;
                    case Shared.DISBaudrate.k20: return TPCANBaudrate.PCAN_BAUD_20K;
                    case Shared.DISBaudrate.k10: return TPCANBaudrate.PCAN_BAUD_10K;
                }
            }

            return TPCANBaudrate.PCAN_BAUD_250K;
        }
    }
}
