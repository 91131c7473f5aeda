using System;
using System.Runtime.InteropServices;

namespace RalreRia {
  /// <summary>
  /// The entry point and the media subtypes of the Windows Media Format runtime (WMVCore.dll)
  /// </summary>
  public static class WMFSDKFunctions {
    /// <summary>
    /// Creates the profile manager, which also serves IWMCodecInfo3
    /// </summary>
    [DllImport("WMVCore.dll")]
    public static extern int WMCreateProfileManager(out IWMProfileManager ppProfileManager);

    public static readonly Guid WMMEDIASUBTYPE_WMSP1 = new Guid("0000000A-0000-0010-8000-00AA00389B71");
    public static readonly Guid WMMEDIASUBTYPE_WMAudioV8 = new Guid("00000161-0000-0010-8000-00AA00389B71");
    public static readonly Guid WMMEDIASUBTYPE_WMAudioV9 = new Guid("00000162-0000-0010-8000-00AA00389B71");
    public static readonly Guid WMMEDIASUBTYPE_WMAudio_Lossless = new Guid("00000163-0000-0010-8000-00AA00389B71");
    public static readonly Guid WMMEDIASUBTYPE_MP3 = new Guid("00000055-0000-0010-8000-00AA00389B71");
    public static readonly Guid WMMEDIASUBTYPE_PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");
  }

  /// <summary>
  /// The data types of attributes and settings
  /// </summary>
  public enum WMT_ATTR_DATATYPE {
    WMT_TYPE_DWORD = 0,
    WMT_TYPE_STRING,
    WMT_TYPE_BINARY,
    WMT_TYPE_BOOL,
    WMT_TYPE_QWORD,
    WMT_TYPE_WORD,
    WMT_TYPE_GUID,
  }

  /// <summary>
  /// The media type of a stream; pbFormat points at its format block
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct WM_MEDIA_TYPE {
    public Guid majortype;
    public Guid subtype;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bFixedSizeSamples;
    [MarshalAs(UnmanagedType.Bool)]
    public bool bTemporalCompression;
    public uint lSampleSize;
    public Guid formattype;
    public IntPtr pUnk;
    public uint cbFormat;
    public IntPtr pbFormat;
  }

  /// <summary>
  /// The format block of an audio stream
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 2)]
  public struct WAVEFORMATEX {
    public ushort wFormatTag;
    public ushort nChannels;
    public int nSamplesPerSec;
    public int nAvgBytesPerSec;
    public ushort nBlockAlign;
    public ushort wBitsPerSample;
    public ushort cbSize;
  }

  /// <summary>
  /// The profile manager; only cast to IWMCodecInfo3 here
  /// </summary>
  [ComImport, Guid("D16679F2-6CA0-472D-8D31-2F5D55AEE155"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IWMProfileManager {
  }

  /// <summary>
  /// The codecs and their formats (IWMCodecInfo, IWMCodecInfo2 and IWMCodecInfo3 in vtable order)
  /// </summary>
  [ComImport, Guid("7E51F487-4D93-4F98-8AB4-27D0565ADC51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IWMCodecInfo3 {
    [PreserveSig]
    int GetCodecInfoCount(ref Guid guidType, out uint pcCodecs);
    [PreserveSig]
    int GetCodecFormatCount(ref Guid guidType, uint dwCodecIndex, out uint pcFormat);
    [PreserveSig]
    int GetCodecFormat(ref Guid guidType, uint dwCodecIndex, uint dwFormatIndex, out IWMStreamConfig ppIStreamConfig);
    [PreserveSig]
    int GetCodecName(ref Guid guidType, uint dwCodecIndex, [MarshalAs(UnmanagedType.LPWStr)] string wszName, ref uint pcchName);
    [PreserveSig]
    int GetCodecFormatDesc(ref Guid guidType, uint dwCodecIndex, uint dwFormatIndex, out IWMStreamConfig ppIStreamConfig,
      [MarshalAs(UnmanagedType.LPWStr)] string wszDesc, ref uint pcchDesc);
    [PreserveSig]
    int GetCodecFormatProp(ref Guid guidType, uint dwCodecIndex, uint dwFormatIndex, [MarshalAs(UnmanagedType.LPWStr)] string pszName,
      out WMT_ATTR_DATATYPE pType, [Out] byte[] pValue, ref uint pdwSize);
    [PreserveSig]
    int GetCodecProp(ref Guid guidType, uint dwCodecIndex, [MarshalAs(UnmanagedType.LPWStr)] string pszName,
      out WMT_ATTR_DATATYPE pType, [Out] byte[] pValue, ref uint pdwSize);
    [PreserveSig]
    int SetCodecEnumerationSetting(ref Guid guidType, uint dwCodecIndex, [MarshalAs(UnmanagedType.LPWStr)] string pszName,
      WMT_ATTR_DATATYPE Type, [In] byte[] pValue, uint dwSize);
  }

  /// <summary>
  /// The settings of a stream; only cast to IWMMediaProps here
  /// </summary>
  [ComImport, Guid("96406BDC-2B2B-11D3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IWMStreamConfig {
  }

  /// <summary>
  /// The media type of a stream
  /// </summary>
  [ComImport, Guid("96406BCE-2B2B-11D3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IWMMediaProps {
    [PreserveSig]
    int GetType(out Guid pguidType);
    [PreserveSig]
    int GetMediaType(IntPtr pType, ref uint pcbType);
  }
}
