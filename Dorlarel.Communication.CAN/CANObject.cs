/*
 * Represents one object entry addressed by index and subindex, holding raw received data and
 * turning it into a typed value and a display string. Assigning Data marks the entry as received.
 * Value then reinterprets the raw data according to DataType, and ValueAsString formats that
 * result according to Format, which can name an enum type, select binary or hex output, or give a
 * numeric format string.
 */
using Dorlarel.UI.General;
using NLog;
using System;
using System.IO;
using System.Text;

namespace Dorlarel.Communication.CAN
{
    public class CANObject : ViewModelBase
    {
        public string Format { get; set; }
        public uint Index { get; set; }
        public byte SubIndex { get; set; }
        public DataType DataType { get; set; }
        public byte Size { get; set; }
        public string Name { get; set; }
        public bool Mappable { get; set; }
        public bool Password { get; set; }
        /// <summary>
        /// Packs index, subindex and size into one 32-bit key: index 0x1018, subindex 0x01 and size
        /// 4 give 0x10180104. Index bits above the low 16 are shifted out.
        /// </summary>
        public uint Key { get { return (uint)(Index << 16) + (uint)(SubIndex << 8) + (uint)Size; } }
        public string LongDescription { get { return $"{Key:X8} : {Name}"; } }
        protected Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only the Data setter raises this flag; writing _data directly leaves it unchanged.
        /// </summary>
        public bool DataReceived { get; set; }
        public object _data;
        public object Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                DataReceived = true;
            }
        }
        /// <summary>
        /// Drops trailing zero bytes, so {0x41,0x42,0,0} becomes {0x41,0x42}. An all-zero array
        /// yields an empty array because FindLastIndex returns -1.
        /// </summary>
        public static byte[] TrimEnd(byte[] array)
        {
            if (array != null)
            {
                int lastIndex = Array.FindLastIndex(array, b => b != 0);
                Array.Resize(ref array, lastIndex + 1);

                return array;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The Float, Integer16 and Integer32 cases unbox Data as uint, so Data must hold a boxed
        /// uint for those types; a null Data gives null in every case.
        /// </summary>
        public object Value
        {
            get
            {
                switch (DataType)
                {
                    case DataType.String:
                        if (Data != null)
                        {
                            return Encoding.Default.GetString(TrimEnd((byte[])Data));
                        }
                        else
                        {
                            return null;
                        }
                    case DataType.Float:
                        if (Data != null)
                        {
                            // Reinterprets the raw bits rather than converting the number, so
                            // 0x3F800000 becomes 1.0f.
                            return BitConverter.ToSingle(BitConverter.GetBytes((UInt32)Data), 0);
                        }
                        else
                        {
                            return null;
                        }
                    case DataType.Integer16:
                        if (Data != null)
                        {
                            // Keeps only the low 16 bits, so 0xFFFF becomes -1.
                            return (Int16)(uint)Data;
                        }
                        else
                        {
                            return null;
                        }
                    case DataType.Integer32:
                        if (Data != null)
                        {
                            // Reinterprets the bits as signed, so 0xFFFFFFFF becomes -1.
                            return (Int32)(uint)Data;
                        }
                        else
                        {
                            return null;
                        }
                    default:
                        if (Data != null)
                        {
                            return Data;
                        }
                        else
                        {
                            return null;
                        }
                };
            }
        }
        /// <summary>
        /// Format must not be null; the constructor defaults it to an empty string, which returns
        /// the value's plain ToString.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                if (Value != null)
                {
                    if (Format.Equals(""))
                    {
                        return Value.ToString();
                    }
                    else if (Format.StartsWith("Dorlarel.")) //_links with to an enum
                    {
                        //load assembly and get the info
                        var asmBackend = System.Reflection.Assembly.LoadFile(new FileInfo("Dorlarel.Shared.dll").FullName);
                        // The assembly file is resolved against the current working directory, and
                        // Format must be the full type name. Enum.Parse accepts the numeric string
                        // and gives the matching member name, or the number itself if no member
                        // matches.
                        var enumType = asmBackend.GetType(Format);

                        if (null == enumType)
                        {
                            logger.Warn("Type " + Format + " not found!");
                            return Value.ToString();
                        }
                        return Enum.Parse(enumType, Value.ToString()).ToString();
                    }
                    else if (Format.StartsWith("B"))
                    {
                        // Pads to at least eight binary digits, so 5 gives 0b00000101, while wider
                        // values keep all their digits.
                        return "0b" + Convert.ToString((UInt32)Value, 2).PadLeft(8, '0');
                    }
                    else if (Format.StartsWith("X"))
                    {
                        // Convert is used so that float values also work here, unlike the
                        // unboxing casts in the other branches. Signed values show their raw bits,
                        // so -1 in an Integer16 with "X4" gives 0xFFFF.
                        var valueBuffer = Value is Int16 || Value is Int32 ? (uint)Data : Convert.ToUInt32(Value);
                        return "0x" + valueBuffer.ToString(Format);
                    }
                    else
                    {
                        // Any other Format is used as a uint numeric format string, so D5 turns 42
                        // into 00042; Value must be a boxed uint here.
                        return ((UInt32)Value).ToString(Format);
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        public CANObject(uint index, byte subIndex, DataType dataType, byte size, string name, bool mappable = false, bool password = false, string format = "")
        {
            Index = index;
            SubIndex = subIndex;
            DataType = dataType;
            Size = size;
            Name = name;
            Mappable = mappable;
            Format = format;
            Password = password;
        }
    }
}
