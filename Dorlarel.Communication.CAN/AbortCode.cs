/*
 * Enumerates SDO abort codes as 32-bit unsigned values, each paired through a Description
 * attribute with readable text that reflection can fetch at run time.
 */
using System.ComponentModel;

namespace Dorlarel.Communication.CAN
{
    /// <summary>
    /// Backing by uint lets a received 32-bit abort value cast directly to a member; an unlisted
    /// value still casts without error but matches no name.
    /// </summary>
    public enum AbortCode : uint
    {
        [Description("Toggle bit not alternated")]
        ToggleNotAlternated = 0x05030000,
        [Description("SDO protocol timed out")]
        SDOTimedOut = 0x05040000,
        [Description("Client/server command specifier not valid or unknown")]
        CommandSpeciferNotValid = 0x05040001,
        [Description("Invalid block size (block mode only)")]
        InvalidBlockSize = 0x05040002,
        [Description("Invalid sequence number (block mode only)")]
        InvalidSequenceNumber = 0x05040003,
        [Description("CRC error (block mode only)")]
        CRCError = 0x05040004,
        [Description("Out of memory")]
        OutOfMemory = 0x05040005,
        /// <summary>
        /// The upper 16 bits group codes by class, e.g. 0x0601xxxx for object access faults.
        /// </summary>
        [Description("Unsupported access to an object")]
        UnsupportedAccess = 0x06010000,
        [Description("Attempt to read a write only object")]
        AttemptReadOfWriteOnly = 0x06010001,
        [Description("Attempt to write a read only object")]
        AttemptWriteOfReadOnly = 0x06010002,
        [Description("Object does not exist in the object dictionary")]
        ObjectNotExists = 0x06020000,
        [Description("General error")]
        GeneralError = 0x08000000,
        [Description("Data cannot be transferred or stored to the application because of the present device state")]
        ServerAborted = 0x08000022,
    }
}
