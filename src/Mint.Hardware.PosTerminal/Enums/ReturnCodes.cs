/*
 * Lists the result codes for terminal operations as an int-backed enum.
 */
namespace Mint.Hardware.PosTerminal.Ingenico.Enums
{
    public enum ReturnCodes
    {
        ECRC_OK = 0,
        /// <summary>
        /// Only ECRC_OK has an explicit value, so ECRC_FAIL is 1 and each later member counts up by
        /// one.
        /// </summary>
        ECRC_FAIL,
        ECRC_FAILEDTOOPENPORT,
        ECRC_FAILEDTOENUMETAREPORTS,
        ECRC_FAILEDTOCONNECT,
        ECRC_NOTOPENED,
        ECRC_NOTINITED,
        ECRC_BUSY,
        ECRC_NODATA,
        ECRC_MESSAGECORRUPTED,
        ECRC_TOOSMALLBUFFER,
        ECRC_DISCONNECTED,
        ECRC_RECVTIMEOUT,
        ECRC_SENDMESSAGE,
        ECRC_CONNECTION,
        ECRC_READ_FILE,
        ECRC_UNKNOWNERROR,
        ECRC_CHECKTERM_TO
    }
}
