/*
 * Tests AudioProfile through IAudioProfile: each test sets filter properties, calls SetFilter, and
 * checks the lists it fills. The last test calls SetCodecVBRSettings on the runtime's
 * IWMCodecInfo3 directly. xUnit builds a new instance for each Fact. Within one Fact, however,
 * settings carry over from one Filter call to the next. Later calls therefore clear earlier
 * settings, for example with CodecsName = "" or SetDefaultProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalreRia.Tests {
  /// <summary>
  /// The jobs of the library, through new AudioProfile() with the WMVCore stand-in as the runtime
  /// </summary>
  public class AudioProfileTests {
    /// <summary>
    /// Every IAudioProfile that Filter returns in a test is this same object, so an earlier
    /// reference also shows the results of later filtering.
    /// </summary>
    private readonly AudioProfile profile = new AudioProfile();

    /// <summary>
    /// Sets the given filter properties, filters, and returns the catalogue
    /// </summary>
    private IAudioProfile Filter(Action<IAudioProfile> set = null) {
      IAudioProfile audio = profile;
      set?.Invoke(audio);
      // A null setter keeps whatever settings are already in place and only refilters.
      Assert.True(audio.SetFilter());
      return audio;
    }

    [Fact]
    public void CatalogueListsBuiltInAndWMACodecs() {
      IAudioProfile all = Filter();
      // Assert.Equal compares order as well as contents, so the catalogue must list its codecs in
      // exactly this sequence.
      Assert.Equal(new[] { "MP3", "AAC", "AC3", "PCM", "MP2", "AMR", "FLAC", "WMA Voice", "WMA", "WMA Pro", "WMA Lossless" },
        all.GetCodecsName());
      // Each codec in the catalogue contributes one name and one GUID.
      Assert.Equal(all.GetCodecsName().Count, all.GetCodecsGUID().Count);
      Assert.Equal(new[] { "3GP", "ANDROID", "APPLE", "AVI", "BD", "FLV", "MKV", "MP3", "MP4", "MPEG", "SONY", "SWF", "WMV", "YOUTUBE" },
        all.GetGroups());
      Assert.Equal(new[] { "3gp", "avi", "flv", "ipod", "mkv", "mp3", "mp4", "mpg", "mts", "psp", "swf", "wmv" }, all.GetFormats());
      Assert.Equal(new byte[] { 1, 2, 6, 8 }, all.GetChannels());
      Assert.Equal(new byte[] { 8, 16, 24, 32 }, all.GetBitsPerSample());
      Assert.Equal(new byte[] { 1, 2 }, all.GetCbrVbr());
      Assert.Equal(new byte[] { 1 }, all.GetPass());
      Assert.Contains(96000, all.GetSamplePerSec());
      // 10000100 is how a quality-100 VBR format is listed, as WMACodecsComeFromTheRuntime shows.
      Assert.Contains(10000100, all.GetBytesPerSec());
    }

    [Fact]
    public void GroupPicksTheProfileSetOfEachCodec() {
      // MP3 maps FLV to its second profile set, which holds only 11025, 22050 and 44100 Hz
      IAudioProfile flv = Filter(a => { a.Group = "FLV"; a.CodecsName = "MP3"; });
      Assert.Equal(new[] { 11025, 22050, 44100 }, flv.GetSamplePerSec());
      Assert.Equal(new[] { "FLV" }, flv.GetGroups());
      // The expected formats are sorted ordinally, because the list comes back in that order.
      Assert.Equal(new[] { "mp3", "avi", "mp4", "mpg", "mkv", "swf", "flv" }.OrderBy(f => f, StringComparer.Ordinal), flv.GetFormats());
      // The empty CodecsName clears the MP3 filter left over from the previous call.
      IAudioProfile mp3 = Filter(a => { a.Group = "MP3"; a.CodecsName = ""; });
      Assert.Equal(new[] { "MP3" }, mp3.GetCodecsName());
      Assert.Equal(new[] { 8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 }, mp3.GetSamplePerSec());
      // a group that no codec has lists nothing
      Assert.Empty(Filter(a => a.Group = "ANY").GetCodecsName());
    }

    [Fact]
    public void FormatRulesOfMp4AndSwf() {
      IAudioProfile mp4 = Filter(a => { a.Format = "mp4"; a.CodecsName = "MP3"; });
      Assert.Equal(new[] { 16000, 22050, 24000, 32000, 44100, 48000 }, mp4.GetSamplePerSec());
      Assert.Equal(new[] { "mp4" }, mp4.GetFormats());
      IAudioProfile swf = Filter(a => { a.Format = "swf"; a.CodecsName = ""; });
      Assert.Equal(new[] { "MP3" }, swf.GetCodecsName());
      Assert.Equal(new[] { 11025, 22050, 44100 }, swf.GetSamplePerSec());
    }

    [Fact]
    public void AnyBitrateCodecSplitsOnGUIView() {
      IAudioProfile maximum = Filter(a => { a.CodecsName = "AAC"; a.Channels = 2; a.SamplePerSec = 44100; });
      // The single value is rate × channels × 6: 44100 × 2 × 6 = 529200.
      Assert.Equal(new[] { 44100 * 2 * 6 }, maximum.GetBytesPerSec());
      // AAC, 2 channels and 44100 Hz are still set from the previous call. Setting GUIView to 1
      // turns the single computed bitrate into a fixed list of six.
      IAudioProfile list = Filter(a => a.GUIView = 1);
      Assert.Equal(new[] { 96000, 128000, 160000, 240000, 320000, 448000 }, list.GetBytesPerSec());
    }

    [Fact]
    public void FiltersOnEveryValue() {
      IAudioProfile pcm = Filter(a => { a.CodecsGUID = "PCM_UxxLE"; a.Channels = 8; a.BitsPerSample = 24; a.SamplePerSec = 48000; });
      // The expected value is bits × channels × rate: 24 × 8 × 48000 = 9216000.
      Assert.Equal(new[] { 24 * 8 * 48000 }, pcm.GetBytesPerSec());
      Assert.Equal(new[] { "AVI" }, pcm.GetGroups());
      // BytesPerSec = 1 is added on top of the PCM filters still in place, and no profile matches
      // that value.
      Assert.Empty(Filter(a => a.BytesPerSec = 1).GetCodecsName());
      // SetDefaultProperties first clears the PCM filters, so only the settings that follow apply.
      IAudioProfile vbr = Filter(a => { a.SetDefaultProperties(); a.CbrVbr = 2; a.Pass = 1; a.Group = "MKV"; });
      Assert.Equal(new[] { "FLAC" }, vbr.GetCodecsName());
    }

    [Fact]
    public void ResetListsTheWholeCatalogueAgain() {
      IAudioProfile all = Filter();
      // ToList takes a copy, because the next Filter call refilters this same object.
      List<int> rates = all.GetSamplePerSec().ToList();
      Filter(a => { a.Group = "3GP"; a.Format = "3gp"; a.CodecsName = "AMR"; a.GUIView = 1; });
      // all shows the 3GP/AMR results because it is the same instance that was just refiltered.
      Assert.Equal(new[] { 8000 }, all.GetSamplePerSec());
      Assert.True(all.SetDefaultProperties());
      Assert.Equal("", all.Group + all.Format + all.CodecsGUID + all.CodecsName);
      Assert.Equal(0, all.Channels + all.SamplePerSec + all.BytesPerSec + all.BitsPerSample + all.CbrVbr + all.Pass + all.GUIView);
      Filter();
      // After the reset, filtering again gives back the rates and the 11 codecs of the first call.
      Assert.Equal(rates, all.GetSamplePerSec());
      Assert.Equal(11, all.GetCodecsName().Count);
    }

    [Fact]
    public void CodecTraits() {
      IAudioProfile audio = profile;
      // isLossless takes codec GUID strings in the forms the catalogue lists them.
      foreach (string lossless in new[] { "PCM_UxxLE", "flac", "WMMEDIASUBTYPE_WMAudio_Lossless" }) {
        Assert.True(audio.isLossless(lossless), lossless);
      }
      // the lossless flag of a WMA codec comes from the runtime's codec name
      Assert.False(audio.isLossless("WMMEDIASUBTYPE_WMAudioV9"));
      Assert.False(audio.isLossless("libmp3lame"));
      Assert.True(audio.isAnyBitrate("libfaac"));
      Assert.False(audio.isAnyBitrate("ac3"));
      // A GUID the catalogue does not know gives false rather than throwing.
      Assert.False(audio.isLossless("unknown"));
      Assert.False(audio.isAnyBitrate("unknown"));
    }

    [Fact]
    public void WMACodecsComeFromTheRuntime() {
      IAudioProfile wmv = Filter(a => a.Group = "WMV");
      Assert.Equal(new[] { "WMA Voice", "WMA", "WMA Pro", "WMA Lossless" }, wmv.GetCodecsName());
      // The WMA GUID strings are the field names of WMFSDKFunctions, listed in the runtime's codec
      // order.
      Assert.Equal(new[] { "WMMEDIASUBTYPE_WMSP1", "WMMEDIASUBTYPE_WMAudioV8", "WMMEDIASUBTYPE_WMAudioV9", "WMMEDIASUBTYPE_WMAudio_Lossless" },
        wmv.GetCodecsGUID());
      Assert.Equal(new[] { "wmv" }, wmv.GetFormats());
      Assert.Equal(new byte[] { 1 }, wmv.GetPass());
      // CBR formats with too few blocks a second are left out: 16000 bytes a second in 5945-byte blocks
      IAudioProfile cbr = Filter(a => { a.CodecsName = "WMA"; a.CbrVbr = 1; });
      Assert.Equal(new[] { 20000, 192000 }, cbr.GetBytesPerSec());
      // VBR formats below quality 100 are left out; quality 100 is stored as 10000100
      IAudioProfile vbr = Filter(a => { a.CodecsName = "WMA Pro"; a.CbrVbr = 2; });
      Assert.Equal(new[] { 10000100 }, vbr.GetBytesPerSec());
      Assert.Equal(new[] { 48000 }, vbr.GetSamplePerSec());
      // CbrVbr = 0 clears the VBR filter from the previous call. WMA Lossless is still listed only
      // as type 2.
      IAudioProfile lossless = Filter(a => { a.CodecsName = "WMA Lossless"; a.CbrVbr = 0; });
      Assert.Equal(new byte[] { 2 }, lossless.GetCbrVbr());
      Assert.Equal(new byte[] { 16, 24 }, lossless.GetBitsPerSample());
    }

    [Fact]
    public void SetCodecVBRSettings() {
      // This GUID is passed as guidType to every codec call below.
      Guid audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
      IWMProfileManager manager;
      Assert.Equal(0, WMFSDKFunctions.WMCreateProfileManager(out manager));
      IWMCodecInfo3 codecInfo = (IWMCodecInfo3)manager;
      IWMCodecInfo3 none = null;
      uint voice = 0, wma = 1, formats;
      byte cbr = 0, vbr = 1, passes = 1;

      // A null codec info returns E_INVALIDARG instead of throwing.
      Assert.Equal(unchecked((int)0x80070057), profile.SetCodecVBRSettings(ref none, ref audio, ref wma, ref vbr, ref passes));
      // a codec without the VBR property is fine in CBR mode only
      Assert.Equal(0, profile.SetCodecVBRSettings(ref codecInfo, ref audio, ref voice, ref cbr, ref passes));
      // Asking for VBR on the codec that lacks the property returns this HRESULT.
      Assert.Equal(unchecked((int)0xC00D0BCD), profile.SetCodecVBRSettings(ref codecInfo, ref audio, ref voice, ref vbr, ref passes));
      // The setting stays on codecInfo: codec 1 enumerates 2 formats in VBR mode and 3 after
      // switching back to CBR, so each count depends on the setting made before it.
      Assert.Equal(0, profile.SetCodecVBRSettings(ref codecInfo, ref audio, ref wma, ref vbr, ref passes));
      Assert.Equal(0, codecInfo.GetCodecFormatCount(ref audio, wma, out formats));
      Assert.Equal(2u, formats);
      Assert.Equal(0, profile.SetCodecVBRSettings(ref codecInfo, ref audio, ref wma, ref cbr, ref passes));
      Assert.Equal(0, codecInfo.GetCodecFormatCount(ref audio, wma, out formats));
      Assert.Equal(3u, formats);
    }
  }
}
