/*
 * Translates the shared baud-rate enum into the PCAN library's baud-rate value, falling back to
 * 250 kbit/s whenever the input is not that enum or has no matching case.
 */
using Peak.Can.Basic;

namespace Dorlarel.Communication.CAN
{
    public class CANUtils
    {
        /// <summary>
        /// Takes object, so any boxed value can be passed; null or another type skips the switch.
        /// </summary>
        public static TPCANBaudrate DISToPCANBaudrate(object baudrate)
        {
            if (baudrate is Shared.DISBaudrate disB)
            {
                switch (disB)
                {
                    case Shared.DISBaudrate.BAUD_1M: return TPCANBaudrate.PCAN_BAUD_1M;
                    case Shared.DISBaudrate.BAUD_800K: return TPCANBaudrate.PCAN_BAUD_800K;
                    case Shared.DISBaudrate.BAUD_500K: return TPCANBaudrate.PCAN_BAUD_500K;
                    case Shared.DISBaudrate.BAUD_250K: return TPCANBaudrate.PCAN_BAUD_250K;
                    case Shared.DISBaudrate.BAUD_125K: return TPCANBaudrate.PCAN_BAUD_125K;
                    case Shared.DISBaudrate.BAUD_100K: return TPCANBaudrate.PCAN_BAUD_100K;
                    case Shared.DISBaudrate.BAUD_50K: return TPCANBaudrate.PCAN_BAUD_50K;
                    case Shared.DISBaudrate.BAUD_20K: return TPCANBaudrate.PCAN_BAUD_20K;
                    case Shared.DISBaudrate.BAUD_10K: return TPCANBaudrate.PCAN_BAUD_10K;
                }
            }

            // Reached for null, non-enum input or an unlisted enum value; a boxed int 500, for
            // example, fails the type test and yields PCAN_BAUD_250K.
            return TPCANBaudrate.PCAN_BAUD_250K;
        }
    }
}
