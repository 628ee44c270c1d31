namespace Dalrania.MediaCenter.UI
{
  using System;

  /// <summary>
  /// Handles a remote control button; returning true marks it handled, so later listeners are not
  /// called.
  /// </summary>
  public delegate Boolean RemoteControlButtonPressDelegate(Experience experience, RemoteControlButton button);

  /// <summary>
  /// The HID code a remote control sends for a button.
  /// </summary>
  public enum RemoteControlButton : ushort
  {
    None = 0x0000,
    Details = 0x0209,
    Guide = 0x008D,
    Start = 0x000D,
    MyTV = 0x0046,
    MyMusic = 0x0047,
    RecordedTV = 0x0048,
    MyPictures = 0x0049,
    MyVideos = 0x004A,
    LiveTV = 0x0025,
    DvdMenu = 0x0024
  }
}
