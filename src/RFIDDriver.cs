/*
 * Controls an RFID reader through a device driver on a Windows CE style platform (coredll), with
 * the reader's settings held in a per-reader registry subkey chosen by the constructor.
 * IsInstalled checks that subkey, the driver DLL file and a device manager lookup, and the
 * descriptive properties need that check to pass. Enable reads the connection number, opens the
 * "RFD{n}:" device and sends the enable control code, leaving the handle open so ComPort can query
 * it. Disable sends the disable control code and closes the handle. Failures surface as
 * RFIDDriverException, carrying either a library code or the Int32 the driver writes into its
 * output buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;

namespace Dalsavan.RFID
{
    /// <summary>
    /// Carries a numeric code, its RFIDDriverMessages value and a message text made from the enum
    /// member name, all fixed at construction.
    /// </summary>
    public class RFIDDriverException : Exception
    {
        #region attributes

        private readonly int _code;
        private readonly string _message;
        private readonly RFIDDriverMessages _rfidDriverMessage;

        #endregion

        #region constructors

        /// <summary>
        /// The message is the enum member name when the code has one, so 5 gives
        /// "RFID_ERR_ALREADY_ENABLED". A code with no member, such as 42, keeps 42 as the enum
        /// value and gives the message "42".
        /// </summary>
        public RFIDDriverException(int Code)
        {
            _code = Code;
            _message = System.Convert.ToString( ( RFIDDriverMessages ) Code );
            _rfidDriverMessage = ( RFIDDriverMessages ) Code;
        }

        public RFIDDriverException(RFIDDriverMessages RFIDDriverMessage)
        {
            _code = ( int )RFIDDriverMessage;
            _message = System.Convert.ToString( RFIDDriverMessage );
            _rfidDriverMessage = RFIDDriverMessage;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the message code.
        /// </summary>
        public int Code
        {
            get { return _code; }
        }

        /// <summary>
        /// Gets the message description.
        /// </summary>
        public override string Message
        {
            get { return _message; }
        }

        public RFIDDriverMessages RFIDDriverMessage
        {
            get { return _rfidDriverMessage; }
        }

        #endregion
    }

    /// <summary>
    /// Each instance keeps its own registry key name, device handle and enabled flag, so two
    /// instances for the same reader open separate handles.
    /// </summary>
    public class RFIDDriver
    {
        #region Driver IO CTL声明
        /// <summary>
        /// Device type placed in the top 16 bits of all three control codes built by CTL_CODE
        /// below.
        /// </summary>
        private const uint TEK_CTL_CODE_FILE_DEVICE_RFID = 0x00008200;
        /// <summary>
        /// Handle value that CreateFile and FindFirstDevice return on failure; IsOpen, Open and
        /// ResearchDevice compare against it.
        /// </summary>
        private const Int32 INVALID_HANDLE_VALUE = -1;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint GENERIC_EXECUTE = 0x20000000;
        private const uint GENERIC_ALL = 0x10000000;

        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint FILE_SHARE_DELETE = 0x00000004;

        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint OPEN_ALWAYS = 4;
        private const uint TRUNCATE_EXISTING = 5;

        private const uint METHOD_BUFFERED = 0x00000000;
        private const uint METHOD_IN_DIRECT = 0x00000001;
        private const uint METHOD_OUT_DIRECT = 0x00000002;
        private const uint METHOD_NEITHER = 0x00000003;

        private const uint FILE_ANY_ACCESS = 0x00000000;
        private const uint FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;
        private const uint FILE_READ_ACCESS = 0x00000001;
        private const uint FILE_WRITE_ACCESS = 0x00000002;


        /// <summary>
        /// Used only by Open, which passes a device name of the form "RFD2:".
        /// </summary>
        [DllImport( "coredll", SetLastError = true )]
        private static extern IntPtr CreateFile( [MarshalAs( UnmanagedType.LPWStr )]
          string lpFileName,
          uint dwDesiredAccess,
          uint dwShareMode,
          IntPtr lpSecurityAttributes,
          uint dwCreationDisposition,
          uint dwFlagsAndAttributes,
          IntPtr hTemplateFile );

        /// <summary>
        /// The buffers are Int32 arrays but the sizes are in bytes, so a one-element output buffer
        /// is passed with size 4.
        /// </summary>
        [DllImport( "coredll", SetLastError = true )]
        private static extern bool DeviceIoControl( IntPtr hDevice, // to the device driver 
          Int32 dwIoControlCode, // of the operation to be performed 
          [In] Int32[] inBuffer,  // to device driver 
          Int32 nInBufferSize, // in bytes 
          [Out] Int32[] outBuffer, // from device driver 
          Int32 nOutBufferSize, // in bytes 
          ref Int32 pBytesReturned, // actual number of bytes received 
          IntPtr lpOverlapped );

        /// <summary>
        /// Filled by FindFirstDevice. dwSize must hold the marshalled size before the call, and
        /// only hDevice is read back.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
        private struct DEVMGR_DEVICE_INFORMATION
        {
            public uint dwSize;
            public IntPtr hDevice;
            public IntPtr hParentDevice;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 6 )]
            public string szLegacyName;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )]
            public string szDeviceKey;
            /// <summary>
            /// Device name like "COM1:"
            /// </summary>
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )]
            public string szDeviceName;
            /// <summary>
            /// Driver mount position name(TCHAR szBusName[DEVMGR_MAX_BUSNAME_LEN]).
            /// Bus name like "Built-in serial port", if the device is on virtual bus, then
            /// bus name is like "FlashDisk0", i.e. bus name is the name of your flash card.
            /// </summary>
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 260 )]
            public string szBusName;
        }

        /// <summary>
        /// Members take the values 0 to 4 in declaration order and are passed as-is to
        /// FindFirstDevice, so reordering them changes the search performed.
        /// </summary>
        private enum DeviceSearchType
        {
            DeviceSearchByLegacyName,
            DeviceSearchByDeviceName,
            DeviceSearchByBusName,
            DeviceSearchByGuid,
            DeviceSearchByParent
        }

        [DllImport( "coredll.dll", SetLastError = true )]
        private static extern IntPtr FindFirstDevice( DeviceSearchType searchType, IntPtr searchParam, ref DEVMGR_DEVICE_INFORMATION pdi );

        [DllImport( "coredll.dll" )]
        private static extern bool CloseHandle( IntPtr hObject );

        [DllImport( "coredll.dll" )]
        private static extern bool FindClose( IntPtr hFindFile );

        [DllImport( "coredll.dll", SetLastError = true )]
        private static extern int GetLastError();
        #endregion

        /// <summary>
        /// Subkey name appended to the registry path for every registry read, so it selects which
        /// reader's settings are used.
        /// </summary>
        protected string RFIDDeviceKey = string.Empty;
        /// <summary>
        /// Driver handle. It is zero while closed, set by Open and reset to zero by Close.
        /// </summary>
        private IntPtr hMSD = IntPtr.Zero;
        /// <summary>
        /// With device type 0x8200, access 0 and method 3, function 0x0A01 gives 0x82000000 |
        /// 0x2804 | 3 = 0x82002807. The two codes below give 0x8200280B and 0x8200280F.
        /// </summary>
        private int IOCTL_ENABLE_RFID_CONNECTION = CTL_CODE( TEK_CTL_CODE_FILE_DEVICE_RFID, 0x0A01, METHOD_NEITHER, FILE_ANY_ACCESS );
        private int IOCTL_DISABLE_RFID_CONNECTION = CTL_CODE( TEK_CTL_CODE_FILE_DEVICE_RFID, 0x0A02, METHOD_NEITHER, FILE_ANY_ACCESS );
        private int IOCTL_GET_COM_PORT_NUMBER = CTL_CODE( TEK_CTL_CODE_FILE_DEVICE_RFID, 0x0A03, METHOD_NEITHER, FILE_ANY_ACCESS );
        #region HelperMethods
        /// <summary>
        /// Becomes true only after the enable control code succeeds, and false only after a
        /// successful Disable.
        /// </summary>
        private bool _IsEnabled;
        /// <summary>
        /// True when the handle is neither zero nor INVALID_HANDLE_VALUE.
        /// </summary>
        private bool IsOpen
        {
            get
            {
                return ( ( hMSD != IntPtr.Zero ) && ( hMSD != ( IntPtr )( INVALID_HANDLE_VALUE ) ) );
            }
        }
        /// <summary>
        /// Returns true if the RFID is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
        }
        /// <summary>
        /// Returns true if the RFID reader is installed.
        /// </summary>
        public bool IsInstalled
        {
            // Every read repeats the registry, file and device manager checks in CheckStatus. Any
            // exception from them, including a failed cast of a registry value, yields false
            // instead of propagating.
            get
            {
                bool IsInstalled = false;
                try
                {
                    CheckStatus();
                    IsInstalled = true;
                }
                catch ( Exception )
                {
                    IsInstalled = false;
                }
                return IsInstalled;
            }
        }

        /// <summary>
        /// Gets the port number on witch the reader in connected to.
        /// </summary>
        public int ComPort
        {
            // The checks run in this order, so a reader that is not installed reports
            // DRIVER_NOT_INSTALLED even if it is also not enabled. The port number is only
            // available between Enable and Disable, while the handle stays open.
            get
            {
                if ( IsInstalled == true )
                {
                    if ( IsEnabled == true )
                    {
                        if ( IsOpen == true )
                        {
                            Int32 InLen = 0;
                            Int32[] inBuf = new Int32[0];
                            Int32 outLen = 1;
                            Int32[] outBuf = new Int32[outLen];
                            Int32 bytesReturned = 0;


                            // No input is sent. The driver writes one Int32 into outBuf, which
                            // holds the port number on success and an error code on failure.
                            if ( DeviceIoControl( hMSD, IOCTL_GET_COM_PORT_NUMBER, inBuf, InLen, outBuf, outLen * sizeof( Int32 ), ref bytesReturned, IntPtr.Zero ) == false )
                            {
                                // A failure that leaves the output at zero is reported as a
                                // version mismatch rather than as RFID_SUCCESS.
                                if ( outBuf[0] == 0 )
                                {
                                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_VERSION_INCOMPATIBILITY );
                                }
                                throw new RFIDDriverException( outBuf[0] );

                            }

                            return outBuf[0];
                        }
                        throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_GETTING_CONNECTION_NUMBER );
                    }
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_ENABLED );
                }

                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        /// <summary>
        /// Gets the reference of the current RFID reader.
        /// </summary>
        public string Reference
        {
            // Reads the "Name" value of the reader's subkey only after IsInstalled passes.
            // Frequency, Supplier and Module below follow the same pattern with their own value
            // names.
            get
            {
                if ( IsInstalled == true )
                {
                    string Reference = string.Empty;

                    // OpenSubKey with one argument opens the key read-only.
                    using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
                    {
                        Reference = ( string )root.GetValue( "Name" );
                    }
                    if ( Reference == null )
                        throw new Exception( "Impossible to get the Product Reference" );
                    return Reference;
                }
                else
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        /// <summary>
        /// Gets the frequency of the current RFID reader.
        /// </summary>
        public string Frequency
        {
            get
            {
                if ( IsInstalled == true )
                {
                    string Frequency = string.Empty;

                    using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
                    {
                        Frequency = ( string )root.GetValue( "FrequencyType" );
                    }
                    if ( Frequency == null )
                        throw new Exception( "Impossible to get the frequency" );
                    return Frequency;
                }
                else
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        /// <summary>
        /// Gets the supplier of the current RFID reader.
        /// </summary>
        public string Supplier
        {
            get
            {
                if ( IsInstalled == true )
                {
                    string Supplier = string.Empty;

                    using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
                    {
                        Supplier = ( string )root.GetValue( "Supplier" );
                    }
                    if ( Supplier == null )
                        throw new Exception( "Impossible to get the supplier name" );
                    return Supplier;
                }
                else
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        public string Module
        {
            get
            {
                if ( IsInstalled == true )
                {
                    string ModuleName = string.Empty;

                    using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
                    {
                        ModuleName = ( string )root.GetValue( "Module" );
                    }
                    if ( ModuleName == null )
                        throw new Exception( "Impossible to get the RFID module name" );
                    return ModuleName;
                }
                else
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        /// <summary>
        /// Gets the library version.
        /// </summary>
        public Version LibraryVersion
        {
            get
            {
                // Fixed version of this library, independent of the registry.
                return new Version( "1.4.0.0" );
            }
        }

        /// <summary>
        /// Gets the driver object version (RFID reader).
        /// </summary>
        public Version DriverVersion
        {
            // Unlike the sibling properties, a missing "DllVersion" value raises
            // GETTING_INFORMATION as an RFIDDriverException instead of a plain Exception.
            get
            {
                if ( IsInstalled == true )
                {
                    string Version = string.Empty;
                    using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
                    {
                        Version = ( string )root.GetValue( "DllVersion" );
                        if ( Version == null )
                            throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_GETTING_INFORMATION );
                    }
                    return new Version( Version );
                }
                else
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public RFIDDriver()
        {
            // The first reader uses the unnumbered subkey "RFIDDevice".
            RFIDDeviceKey = "RFIDDevice";
	}


	/// <summary>
	/// Constructor with Reader number specification
	/// </summary>
	/// <param name="driverNumber">RFID Reader number. Minimum value is 2. Maximum value is 3.</param>
	public RFIDDriver(int driverNumber)
	{
	    // Readers 2 and 3 map to the subkeys "RFIDDevice2" and "RFIDDevice3", and any other number
	    // is rejected before any registry access.
	    if(driverNumber>=2 && driverNumber<=3)
		RFIDDeviceKey = "RFIDDevice" + driverNumber;
	    else
		throw new System.ArgumentException("Valid values are 2 or 3");
	}
        #endregion

        #region private methods

        /// <summary>
        /// The CTL_CODE macro defines I/O control codes. This code is most often seen with device input and output control (IOCTL) requests, but the bit layout allows it to be used with other API functions, such as FSCTL_XXX file system control values.
        /// </summary>
        private static int CTL_CODE( uint DeviceType, uint Function, uint Method, uint Access )
        {
            // Packs the fields as device type in bits 16 to 31, access in bits 14 and 15, function
            // in bits 2 to 13 and method in bits 0 and 1. A device type with bit 15 set yields a
            // negative Int32.
            return ( ( ( Int32 )DeviceType << 16 ) | ( ( Int32 )Access << 14 ) | ( ( Int32 )Function << 2 ) | ( Int32 )Method );
        }

        /// <summary>
        /// Opens the RFID.
        /// </summary>
        private void Open( int connectionNumber )
        {
            // Connection number 2 opens "RFD2:" with execute access, no sharing and OPEN_EXISTING,
            // so the device must already exist.
            hMSD = CreateFile( string.Format( "RFD{0}:", connectionNumber ), GENERIC_EXECUTE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero );

            // Only INVALID_HANDLE_VALUE throws here. A zero handle leaves IsOpen false, and Enable
            // then reports DRIVER_NOT_OPEN.
            if ( hMSD == ( IntPtr )INVALID_HANDLE_VALUE )
            {
                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_OPENING_DRIVER );
            }
        }

        /// <summary>
        /// Close the RFID.
        /// </summary>
        private void Close()
        {
            // If CloseHandle fails, the exception is thrown before hMSD is reset, so the handle
            // field keeps its value.
            if ( IsOpen )
            {
                if ( CloseHandle( hMSD ) == false )
                {
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_CLOSING_DRIVER );
                }
            }

            // Resetting to zero makes IsOpen false, so a second Close does nothing.
            hMSD = IntPtr.Zero;
        }

        /// <summary>
        /// Get the connection Type.
        /// </summary>
        /// <returns>connection Type</returns>
        private int GetConnectionNumber()
        {
            // The same number names the device in Open ("RFD2:") and in the device search in
            // CheckStatus ("RFD2").
            using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
            {
                // A missing value defaults to 0 and is rejected together with an explicit 0. The
                // value must be a DWORD for the int cast to succeed.
                int connection = ( int )root.GetValue( "ConnectionType", 0 );

                if ( connection == 0 )
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_GETTING_CONNECTION_NUMBER );
                return connection;
            }
        }

        /// <summary>
        /// Search the device corresponding to a search parameter.
        /// </summary>
        /// <param name="searchParamString">The string corresponding to the name of a device (ex "COM*").</param>
        /// <returns>The IntPtr result to identify the RFID driver connexion.</returns>
        private IntPtr ResearchDevice( string searchParamString )
        {
            // copy to a local var as a convenience
            DeviceSearchType searchType = DeviceSearchType.DeviceSearchByDeviceName;

            // First call DEVMGR_DEVICE_INFORMATION.DWsize to the size of the structure
            DEVMGR_DEVICE_INFORMATION pDeviceInfo = new DEVMGR_DEVICE_INFORMATION();
            // FindFirstDevice uses dwSize to know how much of the structure it may fill.
            pDeviceInfo.dwSize = ( uint )Marshal.SizeOf( pDeviceInfo );

            // convert string to char pointer for unmanaged code, passes a bstr
            IntPtr searchParam = Marshal.StringToBSTR( searchParamString );

            // now call device manager, sample will search by port passed as char *
            GetLastError();
            // The BSTR is freed right after the call, so it is only valid during the search.
            IntPtr hSearch = FindFirstDevice( searchType, searchParam, ref pDeviceInfo );
            Marshal.FreeBSTR( searchParam );
            // On success the filled structure holds the device's handle, returned below. On
            // failure the error code decides between "not found" and an exception.
            if ( hSearch.ToInt32() == INVALID_HANDLE_VALUE )
            {
                int errCode = Marshal.GetLastWin32Error();
                // Error 18 is treated as the device being absent, so the caller sees IntPtr.Zero
                // instead of an exception.
                if ( 18 == errCode )
                {	// "ERROR_NOT_FOUND->18"
                    return IntPtr.Zero;
                }
                else
                {
                    throw new Exception( "Search failure! Error " + errCode + ".\r\nUse this template 'COM*' to search serial device." );
                }
            }
            else
            {	// found the device, copy results out of driver buffer into a structure for return

                // A non-zero hDevice taken from the filled struct is what CheckStatus treats as
                // "found". The search handle returned by FindFirstDevice is closed here.
                FindClose( hSearch );
                return pDeviceInfo.hDevice;
            }
        }


        /// <summary>
        /// Enables the RFID driver.
        /// </summary>
        public void Enable()
        {
            // A second Enable without Disable throws before any registry or driver access.
            if ( true == _IsEnabled )
            {
                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_ALREADY_ENABLED );
            }
            // Read before opening so a missing connection number fails without touching the
            // driver.
            int connectionType = GetConnectionNumber();
            if ( IsOpen == false )
            {
                Open( connectionType );
            }
            if ( IsOpen == true )
            {
                Int32 outLen = 1;
                Int32[] outBuf = new Int32[outLen];
                Int32 bytesReturned = 0;


                // No input buffer. On failure the driver's one-Int32 output becomes the exception
                // code, and the handle stays open.
                if ( DeviceIoControl( hMSD, IOCTL_ENABLE_RFID_CONNECTION, null, 0, outBuf, outLen * sizeof( Int32 ), ref bytesReturned, IntPtr.Zero ) == false )
                {
                    throw new RFIDDriverException( outBuf[0] );
                }
            }
            else
                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_OPEN );

            // Only reached after the enable control code succeeds, so a failed Enable leaves the
            // flag false.
            _IsEnabled = true;
        }

        /// <summary>
        /// Disables the RFID driver.
        /// </summary>
        public void Disable()
        {
            // Every path through Disable, including the error paths, closes the handle. Calling it
            // when not enabled still closes the handle before throwing ALREADY_DISABLED.
            if ( false == _IsEnabled )
            {
                Close();
                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_ALREADY_DISABLED );
            }

            if ( IsOpen )
            {
                Int32 InLen = 0;
                Int32[] inBuf = new Int32[0];
                Int32 outLen = 1;
                Int32[] outBuf = new Int32[outLen];
                Int32 bytesReturned = 0;

                // Empty input and a one-Int32 output that carries the driver's error code on
                // failure.
                if ( DeviceIoControl( hMSD, IOCTL_DISABLE_RFID_CONNECTION, inBuf, InLen, outBuf, outLen * sizeof( Int32 ), ref bytesReturned, IntPtr.Zero ) == false )
                {
                    Close();
                    throw new RFIDDriverException( outBuf[0] );
                }
            }
            else
            {
                Close();
                throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_OPEN );
            }
            // The handle is closed before the flag is cleared, so a CloseHandle failure leaves
            // _IsEnabled true.
            Close();
            _IsEnabled = false;
        }

        /// <summary>
        /// Check Status of the RFID
        /// </summary>
        /// <returns>the reference of the RFID</returns>
        private string CheckStatus()
        {
            // Each check throws on failure: the "Name" value must exist, the DLL named by
            // "DllName" must be present in \Windows, and device manager must find "RFD{n}" for the
            // configured connection number.
            string Reference = string.Empty;

            using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
            {
                Reference = ( string )root.GetValue( "Name" );
                if ( Reference == null )
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
                // Read with a direct cast, so a missing or non-DWORD value throws here.
                int connection = ( int )root.GetValue( "ConnectionType" );
                string DllName = ( string )root.GetValue( "DllName" );
                if ( File.Exists( "\\Windows\\" + DllName ) == false )
                    throw new Exception( "'" + DllName + "' not installed" );
                // Searches by device name without the trailing colon used by Open.
                if ( ResearchDevice( string.Format( "RFD{0}", connection ) ) == IntPtr.Zero )
                {
                    throw new RFIDDriverException( RFIDDriverMessages.RFID_ERR_DRIVER_NOT_INSTALLED );
                }
                return Reference;
            }
        }

        /// <summary>
        /// Gets all infos.
        /// </summary>
        /// <returns>A List<string></returns>
        public List<string> GetInfos()
        {
            // Reads the reader's registry values without calling IsInstalled, so an incomplete
            // configuration is still listed rather than thrown. Missing strings appear as
            // "(null)", for example "Supplier: (null)".
            List<string> rfidDriverInfos = new List<string>();
            string value = string.Empty;
            string DllName = string.Empty;
            int connection = 0;
            string infoName = string.Empty;
            using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\DalsavanMiritix\\" + RFIDDeviceKey ) )
            {
                infoName = "Name";
                value = ( string )root.GetValue( infoName );
                rfidDriverInfos.Add( infoName + ": " + ( value != null ? value : "(null)" ) );
                infoName = "FrequencyType";
                value = ( string )root.GetValue( infoName );
                rfidDriverInfos.Add( infoName + ": " + ( value != null ? value : "(null)" ) );
                infoName = "Supplier";
                value = ( string )root.GetValue( infoName );
                rfidDriverInfos.Add( infoName + ": " + ( value != null ? value : "(null)" ) );
                infoName = "Module";
                value = ( string )root.GetValue( infoName );
                rfidDriverInfos.Add( infoName + ": " + ( value != null ? value : "(null)" ) );
                infoName = "DllName";
                DllName = ( string )root.GetValue( infoName );
                rfidDriverInfos.Add( infoName + ": " + ( DllName != null ? DllName : "(null)" ) );
                infoName = "ConnectionType";
                // When "ConnectionType" is absent, the line is labelled with the subkey name
                // instead, for example "RFIDDevice2: (null)". A value of 0 is shown as "(null)".
                if ( root.GetValue( infoName ) != null )
                {
                    connection = ( int )root.GetValue( infoName );
                    rfidDriverInfos.Add( infoName + ": " + ( connection != 0 ? connection.ToString() : "(null)" ) );
                }
                else
                    rfidDriverInfos.Add( this.RFIDDeviceKey + ": (null)" );
                if ( DllName != null )
                    rfidDriverInfos.Add( File.Exists( "\\Windows\\" + DllName ) == true ? DllName + ": Installed" : DllName + ": Not installed" );
                // Connection numbers 2 and 3 also report whether vport.dll is present in \Windows.
                if ( connection == 2 || connection == 3 )
                {
                    rfidDriverInfos.Add( File.Exists( "\\Windows\\vport.dll" ) == true ? "vport.dll: Installed" : "vport.dll: Not installed" );
                }
                return rfidDriverInfos;
            }
        }


        #endregion
    }
}
