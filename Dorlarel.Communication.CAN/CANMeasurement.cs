/*
 * Holds inclination values in an array sized at construction; JSON writes them under "i" and
 * leaves out the count.
 */
using Dorlarel.Shared;
using Newtonsoft.Json;

namespace Dorlarel.Communication.CAN
{
    public class CANMeasurement : Measurement
    {
        [JsonIgnore]
        public byte no_of_elements;

        public CANMeasurement(byte elements = 3)
        {
            no_of_elements = elements;
            Inclination = new decimal[no_of_elements];
        }

        [JsonProperty("i")]
        public decimal[] Inclination { get; set; }

        public override string ToString()
        {
            // Shows only the first value; with zero elements this throws IndexOutOfRangeException.
            return Inclination[0].ToString();
        }
    }
}
