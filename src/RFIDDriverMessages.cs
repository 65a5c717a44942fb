/*
 * Numeric codes for RFIDDriverException. The library raises some itself, and driver error integers
 * are cast straight into this enum, so every value must match what the driver writes.
 */
namespace Dalsavan.RFID
{
    public enum RFIDDriverMessages
    {
        /// <summary>
        /// ComPort never reports 0 from a failed query; it raises VERSION_INCOMPATIBILITY instead.
        /// </summary>
        RFID_SUCCESS = 0,
        RFID_ERR_OPENING_DRIVER = 1,
        RFID_ERR_CLOSING_DRIVER = 2,
        RFID_ERR_DRIVER_NOT_OPEN = 3,
        RFID_ERR_GETTING_CONNECTION_NUMBER = 4,
        RFID_ERR_ALREADY_ENABLED = 5,
        RFID_ERR_ALREADY_DISABLED = 6,
        RFID_ERR_DRIVER_NOT_ENABLED = 7,
        RFID_ERR_GETTING_INFORMATION = 8,
        RFID_ERR_VERSION_INCOMPATIBILITY = 9,
        RFID_ERR_UNKNOWN = 10,
        RFID_ERR_READER_CONNECTION = 20,
        RFID_ERR_FW_CHECKING = 21,
        RFID_ERR_GETTING_FW_NAME = 22,

        RFID_ERR_CONFIGURING_XMOD = 50,
        RFID_ERR_POWERING_XMOD = 51,

        RFID_ERR_POWERING_USB = 100,
        RFID_ERR_NO_USB_READER_FOUND = 101,
        RFID_ERR_DETECTING_REAL_PORT = 102,
        RFID_ERR_ACTIVATING_VIRTUAL_PORT = 103,
        RFID_ERR_DEACTIVATING_VIRTUAL_PORT = 104,

        RFID_ERR_DRIVER_NOT_INSTALLED = 999
    }
}
