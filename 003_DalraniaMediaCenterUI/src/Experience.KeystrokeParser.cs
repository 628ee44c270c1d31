/*
 * Receives Windows raw input from remote controls, consumer-control devices and keyboards through
 * a hidden native window, and turns it into state and events on the owning Experience. The
 * constructor creates the window and registers four device classes with it, so WM_INPUT messages
 * reach WndProc even while the window is not in the foreground. WndProc reads the RAWINPUT block
 * in its 32- or 64-bit layout and resolves a normalized device name, caching one per device
 * handle. It sets Experience.IsRemoteKey by matching that name against the configured remote
 * names, and for HID input it passes a button code to the RemoteControlButtonPress handlers. The
 * nested structs and enums mirror the Win32 raw input types for P/Invoke.
 */
namespace Dalrania.MediaCenter.UI
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Windows.Forms;

  partial class Experience
  {
    /// <summary>
    /// Owns a native window handle from construction until Dispose; Experience creates the parser
    /// in Launch and disposes it in Uninitialize.
    /// </summary>
    class KeystrokeParser : NativeWindow, IDisposable
    {
      /// <summary>
      /// Message number Windows sends to a registered window for each raw input event; WndProc acts
      /// on this message and on no other.
      /// </summary>
      public const Int32 WM_INPUT = 255;

      private readonly Experience Experience;
      /// <summary>
      /// Normalized device names keyed by raw input device handle, filled lazily in WndProc so that
      /// each device's name is fetched from Windows only once.
      /// </summary>
      private readonly Dictionary<IntPtr, string> InputDeviceNames;

      // A list of remote control device names that can be
      // matched against the device names Windows returns to us.
      private List<string> RemoteDeviceCompareNames;

      public KeystrokeParser(Experience experience)
      {
        this.Experience = experience;
        InputDeviceNames = new Dictionary<IntPtr, string>();

        // Create the remote event window handle.
        CreateHandle(new CreateParams() { Caption = "" });

        // Register what types of input device this experience cares about.
        RAWINPUTDEVICE[] inputDevices = new RAWINPUTDEVICE[4];

        // 1. Vendor-defined category, remote control device usage.
        inputDevices[0].usUsagePage = 0xFFBC;
        inputDevices[0].usUsage = 0x0088;
        // INPUTSINK delivers input even when this window is not in the foreground, which a hidden
        // window never is; hwndTarget needs the handle made by CreateHandle above.
        inputDevices[0].dwFlags = RIDEV.INPUTSINK;
        inputDevices[0].hwndTarget = Handle;

        // 2. Consumer electronics category, consumer control usage.
        inputDevices[1].usUsagePage = 0x000C;
        inputDevices[1].usUsage = 0x0001;
        inputDevices[1].dwFlags = RIDEV.INPUTSINK;
        inputDevices[1].hwndTarget = Handle;

        // 3. Consumer electronics category, selection usage.
        inputDevices[2].usUsagePage = 0x000C;
        inputDevices[2].usUsage = 0x0080;
        inputDevices[2].dwFlags = RIDEV.INPUTSINK;
        inputDevices[2].hwndTarget = Handle;

        // 4. Generic desktop category, keyboard usage.
        inputDevices[3].usUsagePage = 0x0001;
        inputDevices[3].usUsage = 0x0006;
        inputDevices[3].dwFlags = RIDEV.INPUTSINK;
        inputDevices[3].hwndTarget = Handle;

        // All four entries are registered in one call, with the element size taken from the
        // marshaled struct. A false return throws out of the constructor, and the exception
        // propagates to the code creating the parser.
        if (!RegisterRawInputDevices(inputDevices, (UInt32)inputDevices.Length,
                                     (UInt32)Marshal.SizeOf(inputDevices[0])))
        {
          throw new ApplicationException("Failed to register raw input device(s).");
        }
      }

      /// <summary>
      /// The two GetRawInputData overloads differ only in which pointer-size layout they fill. One
      /// GetRawInputDeviceInfo overload fills the structured info and the other fills the name
      /// string.
      /// </summary>
      [DllImport("User32.dll")]
      private static extern Boolean RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevice,
                                                      UInt32 uiNumDevices, UInt32 cbSize);

      [DllImport("User32.dll")]
      private static extern Int32 GetRawInputData(IntPtr hRawInput, RID uiCommand,
                                                  out RAWINPUT_32 pData, ref Int32 pcbSize,
                                                  Int32 cbSizeHeader);

      [DllImport("User32.dll")]
      private static extern Int32 GetRawInputData(IntPtr hRawInput, RID uiCommand,
                                                  out RAWINPUT_64 pData, ref Int32 pcbSize,
                                                  Int32 cbSizeHeader);

      [DllImport("user32.dll")]
      private static extern UInt32 GetRawInputDeviceInfo(IntPtr deviceHandle, RIDI command,
                                                  ref RID_DEVICE_INFO data, ref Int32 dataSize);

      [DllImport("user32.dll")]
      private static extern UInt32 GetRawInputDeviceInfo(IntPtr deviceHandle, RIDI command,
                                                  StringBuilder data, ref Int32 dataSize);

      /// <summary>
      /// Destroys the window only while it still has a handle, so a second Dispose does nothing.
      /// </summary>
      public void Dispose()
      {
        if (Handle != IntPtr.Zero) DestroyHandle();
      }

      /// <summary>
      /// Queries the RID_DEVICE_INFO for a device handle. cbSize is set to the marshaled structure
      /// size before the call, and dataSize passes that same size in.
      /// </summary>
      private RID_DEVICE_INFO GetDeviceInfo(IntPtr device)
      {
        // Get the size of the Marshal'ed device info structure.
        Int32 dataSize = Marshal.SizeOf(typeof(RID_DEVICE_INFO));
        // Query Windows for the device information structure.
        RID_DEVICE_INFO deviceInfo = new RID_DEVICE_INFO();
        deviceInfo.cbSize = dataSize;
        GetRawInputDeviceInfo(device, RIDI.DEVICEINFO, ref deviceInfo, ref dataSize);
        return deviceInfo;
      }

      /// <summary>
      /// Returns whether a normalized device name is in the configured remote list. On the first
      /// call the list is copied from Environment.RemoteControlDeviceNames, lower-cased and kept,
      /// so later changes to that source are not seen. Contains is case-sensitive, so a name must
      /// already be lower case to match.
      /// </summary>
      private Boolean IsRemoteDevice(String deviceName)
      {
        // If we haven't cached the device names yet.
        if (RemoteDeviceCompareNames == null)
        {
          // Cache the device names from the environment.
          RemoteDeviceCompareNames = new List<String>(Environment.RemoteControlDeviceNames);

          // Lower case the device names so they're consistent with what Windows returns.
          for (Int32 index = 0; index < RemoteDeviceCompareNames.Count; ++index)
          {
            RemoteDeviceCompareNames[index] = RemoteDeviceCompareNames[index].ToLower();
          }
        }
        // Compare the device to know remote controls.
        return RemoteDeviceCompareNames.Contains(deviceName);
      }

      /// <summary>
      /// Acts only on WM_INPUT, and every message, including WM_INPUT, still goes to base.WndProc
      /// at the end. Any failure while reading or dispatching is caught and logged, so no exception
      /// leaves the message loop from here.
      /// </summary>
      protected override void WndProc(ref Message message)
      {
        if (message.Msg == WM_INPUT)
        {
          try
          {
            RAWINPUTHEADER header;
            RAWHID hid;
            RAWKEYBOARD keyboard;
            RAWMOUSE mouse;
            Int32 rawDataSize = 0;
            Int32 rawDataRead;
            // RAWINPUTHEADER holds two IntPtr fields, so it is 16 bytes in a 32-bit process
            // (4+4+4+4) and 24 bytes in a 64-bit one (4+4+8+8). IntPtr.Size picks the struct whose
            // union starts at the matching offset.
            if (IntPtr.Size == 4)
            {
              // Get the raw input structure from the Windows message LParam.
              RAWINPUT_32 rawData = new RAWINPUT_32();
              rawDataSize = Marshal.SizeOf(rawData);
              // rawDataSize passes in the buffer size. The return value is the number of bytes
              // copied, and zero or less is treated as a failure below.
              rawDataRead = GetRawInputData(message.LParam, RID.INPUT, out rawData,
                ref rawDataSize, Marshal.SizeOf(typeof(RAWINPUTHEADER)));
              // Get each of the different parts of the RAWINPUT data structure.
              header = rawData.header;
              hid = rawData.hid;
              keyboard = rawData.keyboard;
              mouse = rawData.mouse;
            }
            else
            {
              // Get the raw input structure from the Windows message LParam.
              RAWINPUT_64 rawData = new RAWINPUT_64();
              rawDataSize = Marshal.SizeOf(rawData);
              rawDataRead = GetRawInputData(message.LParam, RID.INPUT, out rawData,
                ref rawDataSize, Marshal.SizeOf(typeof(RAWINPUTHEADER)));
              // Get each of the different parts of the RAWINPUT data structure.
              header = rawData.header;
              hid = rawData.hid;
              keyboard = rawData.keyboard;
              mouse = rawData.mouse;
            }
            // If we read the input data successfully.
            if (rawDataRead > 0)
            {
              // Try to get the device name from the cache.
              String deviceName;
              // A cache miss costs two Windows calls, after which the name for that handle is
              // stored.
              if (!InputDeviceNames.TryGetValue(header.hDevice, out deviceName))
              {
                // Get the size of the device name string.
                rawDataSize = 0;
                // The call with a null buffer only reports the name length in rawDataSize, which
                // then sizes the StringBuilder for the second call.
                GetRawInputDeviceInfo(header.hDevice, RIDI.DEVICENAME, null, ref rawDataSize);
                // Create a string to hold the device name.
                StringBuilder deviceNameString = new StringBuilder(rawDataSize);
                // Get the actual string from Windows.
                GetRawInputDeviceInfo(header.hDevice, RIDI.DEVICENAME, deviceNameString,
                                      ref rawDataSize);
                deviceName = deviceNameString.ToString();

                // Try to identify the real device name.

                if (deviceName.StartsWith(@"\\?\"))
                {
                  deviceName = deviceName.Substring(4);
                }
                Int32 start = deviceName.IndexOf("#");
                if (start != -1)
                {
                  deviceName = deviceName.Substring(0, deviceName.IndexOf("#", start + 1)).Replace("#", @"\").ToLower();
                }

                // Cache the device name so we don't have to get it again next time.
                InputDeviceNames[header.hDevice] = deviceName;
              }

              // Update the Experience to indicate if this key was a remote key or not.
              Experience.IsRemoteKey = IsRemoteDevice(deviceName);

              // If this was a HID.
              if (header.dwType == RIM.TYPEHID)
              {
                // bCode2 is the high byte and bCode1 the low byte, so bCode1 0x0D with bCode2 0x00
                // gives 0x000D, which is cast to RemoteControlButton. Only HID input reaches the
                // handlers; other input types only update IsRemoteKey.
                RemoteControlButton button = (RemoteControlButton)(UInt16)((hid.bCode2 << 8) | hid.bCode1);
                if (Experience._remoteControlButtonPressed != null)
                {
                  // Handlers run in subscription order, and the first one that returns true stops
                  // the rest from being called.
                  foreach (RemoteControlButtonPressDelegate method in Experience._remoteControlButtonPressed.GetInvocationList())
                  {
                    if (method(Experience, button))
                    {
                      break;
                    }
                  }
                }
              }
            }
            else
            {
              // Lands in the catch below and is only logged; the message still goes to
              // base.WndProc.
              throw new Exception(String.Format("Error reading RAWINPUT: {0}/{1}", rawDataSize, rawDataRead));
            }
          }
          catch (Exception x)
          {
            Log.Emit("Error reading raw input:", x);
          }
        }
        base.WndProc(ref message);
      }

      /// <summary>
      /// RAWINPUT union for 32-bit processes: the mouse, keyboard and HID views all start right
      /// after the 16-byte header, and header.dwType tells which view holds valid data.
      /// </summary>
      [StructLayout(LayoutKind.Explicit)]
      public struct RAWINPUT_32
      {
        [FieldOffset(0)]
        public RAWINPUTHEADER header;
        [FieldOffset(16)]
        public RAWMOUSE mouse;
        [FieldOffset(16)]
        public RAWKEYBOARD keyboard;
        [FieldOffset(16)]
        public RAWHID hid;
      }

      /// <summary>
      /// The same union for 64-bit processes, where the header grows to 24 bytes.
      /// </summary>
      [StructLayout(LayoutKind.Explicit)]
      public struct RAWINPUT_64
      {
        [FieldOffset(0)]
        public RAWINPUTHEADER header;
        [FieldOffset(24)]
        public RAWMOUSE mouse;
        [FieldOffset(24)]
        public RAWKEYBOARD keyboard;
        [FieldOffset(24)]
        public RAWHID hid;
      }

      /// <summary>
      /// HID part of RAWINPUT: dwSizeHid and dwCount come before the report bytes, and the first
      /// three report bytes are exposed as single fields.
      /// </summary>
      public struct RAWHID
      {
        public Int32 dwSizeHid;
        public Int32 dwCount;
        public Byte bUnknown;
        public Byte bCode1;
        public Byte bCode2;
      }

      [Flags]
      public enum MOUSE : UInt16
      {
        MOVE_RELATIVE = 0,
        MOVE_ABSOLUTE = 1,
        VIRTUAL_DESKTOP = 2,
        ATTRIBUTES_CHANGED = 4
      }

      /// <summary>
      /// Field order and sizes must match the native RAWINPUTDEVICE, because its marshaled size is
      /// passed as cbSize to RegisterRawInputDevices.
      /// </summary>
      internal struct RAWINPUTDEVICE
      {
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 usUsagePage;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 usUsage;
        [MarshalAs(UnmanagedType.U4)]
        public RIDEV dwFlags;
        public IntPtr hwndTarget;
      }

      /// <summary>
      /// Common header of every raw input block: hDevice is the key for the device name cache, and
      /// dwType selects the union view.
      /// </summary>
      public struct RAWINPUTHEADER
      {
        public RIM dwType;
        public Int32 Size;
        public IntPtr hDevice;
        public IntPtr wParam;
      }

      public struct RAWKEYBOARD
      {
        public Int16 MakeCode;
        public RI_KEY Flags;
        public Int16 Reserved;
        public UInt16 VKey;
        public UInt32 Message;
        public Int32 ExtraInformation;
      }

      public struct RAWMOUSE
      {
        public MOUSE usFlags;
        public UInt16 usButtonData;
        public RI_MOUSE usButtonFlags;
        public UInt32 ulRawButtons;
        public Int32 lLastX;
        public Int32 lLastY;
        public UInt32 ulExtraInformation;
      }

      public enum RID : int
      {
        INPUT = 0x10000003,
        HEADER = 0x10000005
      }

      public enum RIDEV : int
      {
        REMOVE = 0x00000001,
        PAGEONLY = 0x00000020,
        NOLEGACY = 0x00000030,
        INPUTSINK = 0x00000100,
        CAPTUREMOUSE = 0x00000200,
        NOHOTKEYS = 0x00000200,
        APPKEYS = 0x00000400,
        EXMODEMASK = 0x000000F0
      }

      /// <summary>
      /// Commands for GetRawInputDeviceInfo: DEVICENAME fills a string and DEVICEINFO fills a
      /// RID_DEVICE_INFO.
      /// </summary>
      public enum RIDI : int
      {
        PREPARSEDDATA = 0x20000005,
        DEVICENAME = 0x20000007,
        DEVICEINFO = 0x2000000B
      }

      /// <summary>
      /// Device info union: cbSize and dwType come first, and the mouse, keyboard and HID views
      /// share offset 8.
      /// </summary>
      [StructLayout(LayoutKind.Explicit)]
      private struct RID_DEVICE_INFO
      {
        [FieldOffset(0)]
        public Int32 cbSize;
        [FieldOffset(4)]
        public RIM dwType;
        [FieldOffset(8)]
        public RID_DEVICE_INFO_MOUSE mouse;
        [FieldOffset(8)]
        public RID_DEVICE_INFO_KEYBOARD keyboard;
        [FieldOffset(8)]
        public RID_DEVICE_INFO_HID hid;
      }

      private struct RID_DEVICE_INFO_HID
      {
        public UInt32 dwVendorID;
        public UInt32 dwProductID;
        public UInt32 dwVersionNumber;
        public UInt16 usUsagePage;
        public UInt16 usUsage;
      }

      private struct RID_DEVICE_INFO_KEYBOARD
      {
        public UInt32 dwType;
        public UInt32 dwSubType;
        public UInt32 dwKeyboardMode;
        public UInt32 dwNumberOfFunctionKeys;
        public UInt32 dwNumberOfIndicators;
        public UInt32 dwNumberOfKeysTotal;
      }

      private struct RID_DEVICE_INFO_MOUSE
      {
        public UInt32 dwID;
        public UInt32 dwNumberOfButtons;
        public UInt32 dwSampleRate;
        public Boolean fHasHorizontalWheel;
      }

      /// <summary>
      /// Values of RAWINPUTHEADER.dwType; WndProc dispatches buttons only for TYPEHID.
      /// </summary>
      public enum RIM : int
      {
        TYPEMOUSE = 0,
        TYPEKEYBOARD = 1,
        TYPEHID = 2
      }

      [Flags]
      public enum RI_KEY : ushort
      {
        MAKE = 0,
        BREAK = 1,
        E0 = 2,
        E1 = 4,
        TERMSRV_SET_LED = 8,
        TERMSRV_SHADOW = 0x10
      }

      /// <summary>
      /// Flags of RAWMOUSE.usButtonFlags; the BUTTON_1 to BUTTON_3 names share values with the
      /// left, right and middle names.
      /// </summary>
      [Flags]
      public enum RI_MOUSE : ushort
      {
        None = 0,
        LEFT_BUTTON_DOWN = 0x0001,
        LEFT_BUTTON_UP = 0x0002,
        RIGHT_BUTTON_DOWN = 0x0004,
        RIGHT_BUTTON_UP = 0x0008,
        MIDDLE_BUTTON_DOWN = 0x0010,
        MIDDLE_BUTTON_UP = 0x0020,
        BUTTON_1_DOWN = 0x0001,
        BUTTON_1_UP = 0x0002,
        BUTTON_2_DOWN = 0x0004,
        BUTTON_2_UP = 0x0008,
        BUTTON_3_DOWN = 0x0010,
        BUTTON_3_UP = 0x0020,
        BUTTON_4_DOWN = 0x0040,
        BUTTON_4_UP = 0x0080,
        BUTTON_5_DOWN = 0x0100,
        BUTTON_5_UP = 0x0200,
        WHEEL = 0x0400
      }
    }
  }
}
