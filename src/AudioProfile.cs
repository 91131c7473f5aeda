/*
 * Builds an in-memory table of audio encoding profiles and narrows it on demand to the values that
 * fit a partly filled set of filter properties. Each profile records codec, channels, sample rate,
 * bitrate, bits per sample, rate mode and pass. The constructor registers each codec in several
 * parallel lists that share one codec index. It then runs that codec's generator, which appends
 * profiles tagged with the index. Windows Media audio codecs are found at run time through the
 * Windows Media Format SDK codec enumeration interfaces. Callers set any of the public properties,
 * call SetFilter, then read the Get* lists, which hold the distinct values of every profile that
 * passed.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalreRia {
  /// <summary>
  /// The class containing required info about audio format
  /// </summary>
  /// <seealso cref="IAudioProfile"/>
  public class AudioProfile: IAudioProfile {
    /// <summary>
    /// The media containers groups
    /// </summary>
    private string propGroup = "";
    /// <summary>
    /// The format
    /// </summary>
    private string propFormat = "";
    /// <summary>
    /// The codec GUID
    /// </summary>
    private string propCodecsGUID = "";
    /// <summary>
    /// The codec name
    /// </summary>
    private string propCodecsName = "";

    /// <summary>
    /// The number of channels
    /// </summary>
    private byte propChannels;
    /// <summary>
    /// The sampling rate in Hz
    /// </summary>
    private int propSamplePerSec;
    /// <summary>
    /// The bitrate
    /// </summary>
    private int propBytesPerSec;
    /// <summary>
    /// The amount of bits per sample
    /// </summary>
    private byte propBitsPerSample;
    /// <summary>
    /// The type of bitrate
    /// </summary>
    private byte propCbrVbr;
    /// <summary>
    /// The pass 
    /// </summary>
    private byte propPass;
    /// <summary>
    /// The flag formats for WEB/GUI views formats
    /// </summary>
    private byte propGUIView;

    /// <summary>
    /// Gets or sets the group of media containers
    /// </summary>
    public string Group {
      // Setters only store the value; the out lists change only when SetFilter runs again.
      get { return propGroup; }
      set { propGroup = value; }
    }
    /// <summary>
    /// Gets or sets the format
    /// </summary>
    public string Format {
      get { return propFormat; }
      set { propFormat = value; }
    }
    /// <summary>
    /// Gets or sets the codec GUID
    /// </summary>
    public string CodecsGUID {
      get { return propCodecsGUID; }
      set { propCodecsGUID = value; }
    }
    /// <summary>
    /// Gets or sets the codec name
    /// </summary>
    public string CodecsName {
      get { return propCodecsName; }
      set { propCodecsName = value; }
    }
    /// <summary>
    /// Gets or sets the number of channels
    /// </summary>
    public byte Channels {
      get { return propChannels; }
      set { propChannels = value; }
    }
    /// <summary>
    /// Gets or sets the sampling rate in Hz
    /// </summary>
    public int SamplePerSec {
      get { return propSamplePerSec; }
      set { propSamplePerSec = value; }
    }
    /// <summary>
    /// Gets or sets the bitrate
    /// </summary>
    public int BytesPerSec {
      get { return propBytesPerSec; }
      set { propBytesPerSec = value; }
    }
    /// <summary>
    /// Gets or sets the amount of bits per sample
    /// </summary>
    public byte BitsPerSample {
      get { return propBitsPerSample; }
      set { propBitsPerSample = value; }
    }
    /// <summary>
    /// Gets or sets the type of bitrate
    /// </summary>
    public byte CbrVbr {
      get { return propCbrVbr; }
      set { propCbrVbr = value; }
    }
    /// <summary>
    /// Gets or sets the pass
    /// </summary>
    public byte Pass {
      get { return propPass; }
      set { propPass = value; }
    }
    /// <summary>
    /// Gets or sets the flag for WEB/GUI views formats
    /// </summary>
    public byte GUIView {
      get { return propGUIView; }
      set { propGUIView = value; }
    }

    /// <summary>
    /// The collection of given groups
    /// </summary>
    private List<string> outlistGroups = new List<string>();
    /// <summary>
    /// The collection of given formats
    /// </summary>
    private List<string> outlistFormats = new List<string>();
    /// <summary>
    /// The collection of given codecs GUID
    /// </summary>
    private List<string> outlistCodecsGUID = new List<string>();
    /// <summary>
    /// The collection of given codec names
    /// </summary>
    private List<string> outlistCodecsName = new List<string>();
    /// <summary>
    /// The collection of given channels
    /// </summary>
    private List<byte> outlistChannels = new List<byte>();
    /// <summary>
    /// The collection of given samplerates
    /// </summary>
    private List<int> outlistSamplePerSec = new List<int>();
    /// <summary>
    /// The collection of given bitrates
    /// </summary>
    private List<int> outlistBytesPerSec = new List<int>();
    /// <summary>
    /// The collection of given bits per sample
    /// </summary>
    private List<byte> outlistBitsPerSample = new List<byte>();
    /// <summary>
    /// The collection of given flags containing type of bitrate
    /// </summary>
    private List<byte> outlistCbrVbr = new List<byte>();
    /// <summary>
    /// The collection of given passes
    /// </summary>
    private List<byte> outlistPass = new List<byte>();

    /// <summary>
    /// The structure containing full profile
    /// </summary>
    private struct AudioFormatex {
      /// <summary>
      /// Not an index into supportGroups but a per-codec variant number; SetFilter compares it with
      /// the entry of supportCodecGroupsID for the requested group, or with 0 when no group is set.
      /// </summary>
      public byte GroupID;
      /// <summary>
      /// Index into the parallel supportCodec* lists, taken from supportCodecsGUID.Count at
      /// generation time.
      /// </summary>
      public byte CodecID;
      public byte Channels;
      public int SamplePerSec;
      /// <summary>
      /// Values are on the scale of 128000; FLAC profiles and WMA VBR profiles store the fixed
      /// value 10000100 instead of a real rate.
      /// </summary>
      public int BytesPerSec;
      public byte BitsPerSample;
      public byte CbrVbr;
      public byte Pass;
      /// <summary>
      /// 0 or 1; the generators set 0 on a chosen subset, such as the listed MP3 rates, or the
      /// single maximum-rate entry for AAC.
      /// </summary>
      public byte GUIView;
    }

    /// <summary>
    /// The given groups of media containers
    /// </summary>
    private string[] supportGroups = {
      "ANY",
      "AVI",
      "MP4",
      "WMV",
      "3GP",
      "MPEG",
      "MKV",
      "SWF",
      "MP3",
      "APPLE",
      "ANDROID",
      "SONY",
      "YOUTUBE",
      "DVD",
      "BD",
      "FLV",
    };
    /// <summary>
    /// The given channels. 
    ///<para>1 - Mono</para>
    ///<para>2 - Stereo</para>
    ///<para>6 - 5.1</para>
    ///<para>8 - 7.1</para>
    /// </summary>
    private byte[] supportChannels = { 1, 2, 6, 8 };
    /// <summary>
    /// The given bits per sample
    /// </summary>
    private byte[] supportBitsPerSample = { 8, 16, 24, 32 };
    /// <summary>
    /// Groups of media containers that supports given format
    /// </summary>
    private List<List<string>> supportGroupFormats =
      new List<List<string>>();
    /// <summary>
    /// Groups of media containers that supports given codecs
    /// </summary>
    private List<List<string>> supportCodecGroups =
      new List<List<string>>();
    /// <summary>
    /// Parallel to supportCodecGroups: for codec c and group position p, the variant number that a
    /// profile's GroupID must equal when the filter names that group.
    /// </summary>
    private List<List<byte>> supportCodecGroupsID =
      new List<List<byte>>();
    /// <summary>
    /// Formats of media containers that supports gived codecs
    /// </summary>
    private List<List<string>> supportCodecFormats =
      new List<List<string>>();
    /// <summary>
    /// The codecs GUID
    /// </summary>
    private List<string> supportCodecsGUID = new List<string>();
    /// <summary>
    /// The codec names
    /// </summary>
    private List<string> supportCodecsName = new List<string>();
    /// <summary>
    /// 1 for codecs reported as lossless by isLossless, indexed like supportCodecsGUID.
    /// </summary>
    private List<byte> supportCodecsLossless = new List<byte>();
    /// <summary>
    /// 1 makes SetFilter apply the GUIView filter even when the GUIView property is zero; only AAC
    /// is registered with 1.
    /// </summary>
    private List<byte> supportCodecsAnyBitrate = new List<byte>();
    /// <summary>
    /// The profiles
    /// </summary>
    private List<AudioFormatex> FullProfiles = new List<AudioFormatex>();

    /// <summary>
    /// Constructor fills again all media containers' format support,
    /// codec support and generate profiles
    /// </summary>
    public AudioProfile() {
      //Containers generation
      // AVI format support
      supportGroupFormats.Add(new List<string>());
      // Index 0 here is AVI, so each index is one less than the matching position in
      // supportGroups, which starts with "ANY".
      supportGroupFormats[0].Add("avi");
      // MP4 format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[1].Add("mp4");
      // WMV format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[2].Add("wmv");
      // 3GP format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[3].Add("3gp");
      // MPEG format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[4].Add("mpg");
      // MKV format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[5].Add("mkv");
      // SWF format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[6].Add("swf");
      // MP3 format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[7].Add("mp3");
      // APPLE format support
      supportGroupFormats.Add(new List<string>());
      // APPLE and SONY list two formats each; the other groups list one.
      supportGroupFormats[8].Add("mp4");
      supportGroupFormats[8].Add("ipod");
      // ANDROID format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[9].Add("mp4");
      // SONY format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[10].Add("psp");
      supportGroupFormats[10].Add("mp4");
      // YOUTUBE format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[11].Add("mp4");
      // DVD format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[12].Add("vob");
      // BD format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[13].Add("mts");
      // FLV format support
      supportGroupFormats.Add(new List<string>());
      supportGroupFormats[14].Add("flv");

      //Codecs generation
      // MP3 support
      supportCodecFormats.Add(new List<string>());
      // supportCodecsGUID.Count is the index of the codec being registered, because its GUID is
      // appended last. Every parallel list must get its entry before that Add, or the entries
      // shift to the wrong codec.
      supportCodecFormats[supportCodecsGUID.Count].Add("mp3");
      supportCodecFormats[supportCodecsGUID.Count].Add("avi");
      supportCodecFormats[supportCodecsGUID.Count].Add("mp4");
      supportCodecFormats[supportCodecsGUID.Count].Add("mpg");
      supportCodecFormats[supportCodecsGUID.Count].Add("mkv");
      supportCodecFormats[supportCodecsGUID.Count].Add("swf");
      supportCodecFormats[supportCodecsGUID.Count].Add("flv");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("MP3");
      // For MP3 every group maps to variant 0 except FLV, which maps to 1, so an FLV filter only
      // sees the profiles tagged 1 by GenerateMP3Profiles.
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("AVI");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("MP4");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("MPEG");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("MKV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("SWF");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("ANDROID");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("YOUTUBE");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("FLV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(1);
      // Appending the GUID fixes the codec index, so GenerateMP3Profiles, called after it, uses
      // Count - 1 to tag its profiles.
      supportCodecsGUID.Add("libmp3lame");
      supportCodecsName.Add("MP3");
      supportCodecsLossless.Add(0);
      supportCodecsAnyBitrate.Add(0);
      GenerateMP3Profiles();
      // AAC support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("mp4");
      supportCodecFormats[supportCodecsGUID.Count].Add("mkv");
      supportCodecFormats[supportCodecsGUID.Count].Add("3gp");
      supportCodecFormats[supportCodecsGUID.Count].Add("psp");
      supportCodecFormats[supportCodecsGUID.Count].Add("ipod");
      supportCodecFormats[supportCodecsGUID.Count].Add("flv");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("MP4");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("MKV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("3GP");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("APPLE");
      // The APPLE, ANDROID and SONY groups select AAC variant 1, the per-channel bitrate set,
      // while the other groups select variant 0.
      supportCodecGroupsID[supportCodecsGUID.Count].Add(1);
      supportCodecGroups[supportCodecsGUID.Count].Add("ANDROID");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(1);
      supportCodecGroups[supportCodecsGUID.Count].Add("SONY");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(1);
      supportCodecGroups[supportCodecsGUID.Count].Add("FLV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecsGUID.Add("libfaac");
      supportCodecsName.Add("AAC");
      supportCodecsLossless.Add(0);
      supportCodecsAnyBitrate.Add(1);
      GenerateAACProfiles();
      // AC3 support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("avi");
      supportCodecFormats[supportCodecsGUID.Count].Add("mp4");
      supportCodecFormats[supportCodecsGUID.Count].Add("mkv");
      supportCodecFormats[supportCodecsGUID.Count].Add("mts");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("AVI");
      // AC3 uses three variants: AVI selects 1, the reduced-bitrate set; MP4 and MKV select 0; BD
      // selects 2, the 48000 Hz entries.
      supportCodecGroupsID[supportCodecsGUID.Count].Add(1);
      supportCodecGroups[supportCodecsGUID.Count].Add("MP4");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("MKV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecGroups[supportCodecsGUID.Count].Add("BD");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(2);
      supportCodecsGUID.Add("ac3");
      supportCodecsName.Add("AC3");
      supportCodecsLossless.Add(0);
      supportCodecsAnyBitrate.Add(0);
      GenerateAC3Profiles();
      // PCM support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("avi");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("AVI");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecsGUID.Add("PCM_UxxLE");
      supportCodecsName.Add("PCM");
      // PCM and FLAC are the only codecs registered here with the lossless flag set.
      supportCodecsLossless.Add(1);
      supportCodecsAnyBitrate.Add(0);
      GeneratePCMProfiles();
      // MP2 support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("mpg");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("MPEG");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecsGUID.Add("mp2");
      supportCodecsName.Add("MP2");
      supportCodecsLossless.Add(0);
      supportCodecsAnyBitrate.Add(0);
      GenerateMP2Profiles();
      // AMR support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("3gp");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("3GP");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecsGUID.Add("libopencore_amrnb");
      supportCodecsName.Add("AMR");
      supportCodecsLossless.Add(0);
      supportCodecsAnyBitrate.Add(0);
      GenerateAMRProfiles();
      // FLAC support
      supportCodecFormats.Add(new List<string>());
      supportCodecFormats[supportCodecsGUID.Count].Add("mkv");
      supportCodecGroups.Add(new List<string>());
      supportCodecGroupsID.Add(new List<byte>());
      supportCodecGroups[supportCodecsGUID.Count].Add("MKV");
      supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
      supportCodecsGUID.Add("flac");
      supportCodecsName.Add("FLAC");
      supportCodecsLossless.Add(1);
      supportCodecsAnyBitrate.Add(0);
      GenerateFLACProfiles();
      // All WMA support
      GenerateWMAProfiles();
    }

    /// <summary>
    /// Generates MP3 codec profiles
    /// </summary>
    private void GenerateMP3Profiles() {
      AudioFormatex temp;
      // The subset of bitrates that get GUIView 0; the other values in supportedBytesPerSecAll get
      // 1.
      List<int> supportedBytesPerSec = new List<int>(new int[] {
        24000, 40000, 56000, 80000, 112000, 144000, 224000 });
      List<int> supportedBytesPerSecAll = new List<int>(new int[] {
        8000, 16000, 24000, 32000, 40000, 48000, 56000, 64000, 80000,
        96000, 112000, 128000, 144000, 160000, 192000, 224000, 256000, 320000 });
      List<int> supportedSamplePerSec = new List<int>(new int[] {
        8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 });

      // The MP3 codec was just registered, so its index is Count - 1.
      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      temp.CbrVbr = 1;
      temp.Pass = 1;

      // k = 0 and 1 select 1 and 2 channels from supportChannels.
      for (int k = 0; k < 2; k++) {
        temp.Channels = supportChannels[k];
        for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
          temp.SamplePerSec = supportedSamplePerSec[i];

          for (int j = 0; j < supportedBytesPerSecAll.Count(); j++) {
            // Drops the lowest bitrate, 8000, for stereo only.
            if (!((j == 0) && (k > 0))) {

              // i > 5 means 32000, 44100 or 48000 Hz; these skip bitrates under 32000 and the
              // value 144000. Lower rates skip anything above 160000. For example mono 8000 Hz
              // keeps 14 bitrates, 8000 through 160000, and mono 44100 Hz keeps 14, 32000 through
              // 320000 without 144000.
              if (i > 5) {
                if (supportedBytesPerSecAll[j] < 32000) { continue; }
                else if (supportedBytesPerSecAll[j] == 144000) { continue; }
              }
              else {
                if (supportedBytesPerSecAll[j] > 160000) { continue; }
              }

              temp.BytesPerSec = supportedBytesPerSecAll[j];
              temp.GUIView = 1;
              if (supportedBytesPerSec.Contains(supportedBytesPerSecAll[j])) {
                temp.GUIView = 0;
              }
              // The same struct is reused; each Add copies its current values into the list, so
              // later changes do not alter stored profiles.
              temp.GroupID = 0; //Avi
              FullProfiles.Add(temp);
              // Only these three rates also get a variant 1 copy, which is what the FLV group of
              // MP3 selects.
              if ((temp.SamplePerSec == 44100) || (temp.SamplePerSec == 22050) || (temp.SamplePerSec == 11025)) {
                temp.GroupID = 1; //MP4
                FullProfiles.Add(temp);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Generates AAC codec profiles
    /// </summary>
    private void GenerateAACProfiles() {
      // Fields left unset in this struct stay zero until assigned below.
      AudioFormatex temp = new AudioFormatex();
      List<int> supportedBytesPerSecAll = new List<int>(new int[] {
        8000, 16000, 32000, 48000, 64000, 96000,
        128000, 160000, 240000, 320000, 448000, 576000, 768000, 960000, 1152000 });
      List<int> supportedSamplePerSecAll = new List<int>(new int[] {
        8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 });

      // Every profile in this first pass is variant 0.
      temp.GroupID = 0; //Avi
      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      temp.CbrVbr = 1;
      temp.Pass = 1;

      // j = 0..2 picks 1, 2 and 6 channels.
      for (int j = 0; j < 3; j++) {
        temp.Channels = supportChannels[j];

        for (int i = 0; i < supportedSamplePerSecAll.Count(); i++) {
          temp.SamplePerSec = supportedSamplePerSecAll[i];

          // The multiplier is 1 for mono, 2 for stereo and 4 for six channels.
          int channels = j == 3 ? 5 : j == 2 ? 4 : j + 1;

          // Bitrate window per rate: for mono 44100 Hz min is 44100 and max 264600, which keeps
          // 48000, 64000, 96000, 128000, 160000 and 240000 with GUIView 1.
          int maxByteRate = channels * temp.SamplePerSec * 6;
          int minByteRate = channels * temp.SamplePerSec;

          for (int l = 0; l < supportedBytesPerSecAll.Count(); l++) {
            if ((supportedBytesPerSecAll[l] >= minByteRate) &&
            (supportedBytesPerSecAll[l] <= maxByteRate)) {
              temp.BytesPerSec = supportedBytesPerSecAll[l];
              temp.GUIView = 1;
              FullProfiles.Add(temp);
            }
          }

          //And max bitrate profiles
          temp.BytesPerSec = maxByteRate;
          // The computed maximum, 264600 in the mono 44100 Hz case, is added once more as the only
          // GUIView 0 entry. Because AAC is flagged any-bitrate, a filter with GUIView 0 shows
          // just these entries.
          temp.GUIView = 0;
          FullProfiles.Add(temp);
        }
      }

      // Second pass builds variant 1 for mono and stereo.
      temp.GroupID = 1; //MP4

      for (int j = 0; j < 2; j++) {
        temp.Channels = supportChannels[j];

        for (int i = 0; i < supportedSamplePerSecAll.Count(); i++) {
          temp.SamplePerSec = supportedSamplePerSecAll[i];

          int channels = j == 3 ? 5 : j == 2 ? 4 : j + 1;

          int maxByteRate = channels * temp.SamplePerSec * 6;
          int minByteRate = channels * temp.SamplePerSec;

          // Only the first eight bitrates, 8000 to 160000, are scaled by the channel count. For
          // stereo 44100 Hz the window is 88200 to 529200, keeping 96000, 128000, 192000, 256000
          // and 320000.
          for (int l = 0; l < 8; l++) {
            if ((supportedBytesPerSecAll[l] * temp.Channels >= minByteRate) &&
            (supportedBytesPerSecAll[l] * temp.Channels <= maxByteRate)) {
              temp.BytesPerSec = supportedBytesPerSecAll[l] * temp.Channels;
              temp.GUIView = 1;
              FullProfiles.Add(temp);
            }
          }

          //And max bitrate profiles
          temp.BytesPerSec = maxByteRate;
          // Each rate again ends with its maximum, 529200 for stereo 44100 Hz, as the GUIView 0
          // entry.
          temp.GUIView = 0;
          FullProfiles.Add(temp);
        }
      }
    }
    /// <summary>
    /// Generates AC3 codec profiles
    /// </summary>
    private void GenerateAC3Profiles() {
      AudioFormatex temp = new AudioFormatex();
      // The full bitrate table at the top sample rates; the loops derive lower-rate tables from it
      // by shifting.
      List<int> supportedBytesPerSec = new List<int>(new int[] {
        32000, 40000, 48000, 56000, 64000, 80000, 96000, 112000, 128000, 160000, 192000,
        224000, 256000, 320000, 384000, 448000, 512000, 576000, 640000
      });
      List<int> supportedSamplePerSec = new List<int>(new int[] {
        32000, 44100, 48000});

      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      temp.CbrVbr = 1;
      temp.Pass = 1;

      // k = 2, 1, 0 divides both rates and bitrates by 4, 2 and 1. The three base rates therefore
      // yield 8000, 11025 and 12000 Hz, then 16000, 22050 and 24000, then the base rates
      // themselves.
      for (int k = 2; k >= 0; k--) {
        for (int j = 0; j < 3; j++) {
          temp.Channels = supportChannels[j];

          for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
            temp.SamplePerSec = supportedSamplePerSec[i] >> k;

            for (int l = 0; l < supportedBytesPerSec.Count(); l++) {
              temp.BytesPerSec = supportedBytesPerSec[l] >> k;

              // Same channel multiplier as AAC: 1, 2 or 4 for 1, 2 or 6 channels.
              int channels = j == 3 ? 5 : j == 2 ? 4 : j + 1;
              int maxByteRate = channels * temp.SamplePerSec * 6;
              int minByteRate = channels * temp.SamplePerSec;

              // Bitrate divided by channels times rate. For mono 48000 Hz a bitrate of 192000
              // gives 4.0 and is rejected, while stereo at the same bitrate gives 2.0 and passes.
              float bitpersample = (float)temp.BytesPerSec / (temp.Channels * temp.SamplePerSec);

              // A profile must lie in the channel window and stay at or under 2.6. For mono 48000
              // Hz that keeps 48000 through 112000.
              if ((temp.BytesPerSec >= minByteRate) &&
              (temp.BytesPerSec <= maxByteRate) && (bitpersample <= 2.6)) {
                temp.GUIView = 1;
                temp.GroupID = 0; //Avi
                FullProfiles.Add(temp);
                // Only unshifted 48000 Hz entries get the BD variant 2 copy.
                if (temp.SamplePerSec == 48000) {
                  temp.GroupID = 2; //BD 48kHz
                  FullProfiles.Add(temp);
                }
                // The MP4 variant 1 copy uses the unshifted table values. It is skipped when the
                // base rate is 44100 or 48000 with base bitrate 384000 or more, or when the base
                // rate is 32000 with base bitrate 320000 or more.
                if (!((supportedSamplePerSec[i] >= 44100) && (supportedBytesPerSec[l] >= 384000))
                &&
                 !((supportedSamplePerSec[i] == 32000) && (supportedBytesPerSec[l] >= 320000))) {
                  temp.GroupID = 1; //MP4
                  FullProfiles.Add(temp);
                }
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Generates PCM codec profiles
    /// </summary>
    private void GeneratePCMProfiles() {
      AudioFormatex temp = new AudioFormatex();
      List<int> supportedSamplePerSec = new List<int>(new int[] { 8000, 11025, 12000, 16000, 22050, 24000, 32000, 44100, 48000 });

      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.CbrVbr = 1;
      temp.Pass = 1;
      temp.GroupID = 0;

      // 4 bit depths times 4 channel counts times 9 rates gives 144 PCM profiles, all variant 0
      // with GUIView 1.
      for (int j = 0; j < supportBitsPerSample.Count(); j++) {
        temp.BitsPerSample = supportBitsPerSample[j];

        for (int k = 0; k < 4; k++) {
          temp.Channels = supportChannels[k];

          for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
            temp.SamplePerSec = supportedSamplePerSec[i];
            temp.GUIView = 1;

            //Maximum bitrate
            temp.BytesPerSec = temp.BitsPerSample * temp.Channels * temp.SamplePerSec;

            // The stored rate is bits times channels times rate, for example 16 × 2 × 44100 =
            // 1411200.
            FullProfiles.Add(temp);
          }
        }
      }
    }
    /// <summary>
    /// Generates MP2 codec profiles
    /// </summary>
    private void GenerateMP2Profiles() {
      AudioFormatex temp;
      List<int> supportedBytesPerSec = new List<int>(new int[] {
        40000, 56000, 80000, 112000, 224000 });
      List<int> supportedBytesPerSecAll = new List<int>(new int[] {
        32000, 40000, 48000, 56000, 64000, 80000, 96000, 112000, 128000, 160000, 192000,
        224000, 256000, 320000 });
      List<int> supportedSamplePerSec = new List<int>(new int[] {
        16000, 22050, 24000, 32000, 44100, 48000 });

      // MP2 gets 2 channel counts times 6 rates times 14 bitrates, 168 profiles, all variant 0.
      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      temp.CbrVbr = 1;
      temp.Pass = 1;
      temp.GroupID = 0;

      for (int k = 0; k < 2; k++) {
        temp.Channels = supportChannels[k];
        for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
          temp.SamplePerSec = supportedSamplePerSec[i];

          for (int j = 0; j < supportedBytesPerSecAll.Count(); j++) {
            //16000 slider
            if (i > 2) {
              // i > 2 means 32000 Hz and up use the table as is; 16000, 22050 and 24000 Hz use
              // half of each value.
              temp.BytesPerSec = supportedBytesPerSecAll[j];
            }
            else {
              temp.BytesPerSec = supportedBytesPerSecAll[j] / 2;
            }
            temp.GUIView = 1;
            // The check uses the possibly halved value, so at 22050 Hz the table entry 80000
            // becomes 40000 and gets GUIView 0.
            if (supportedBytesPerSec.Contains(temp.BytesPerSec)) {
              temp.GUIView = 0;
            }
            FullProfiles.Add(temp);
          }
        }
      }
    }
    /// <summary>
    /// Generates AMR codec profiles
    /// </summary>
    private void GenerateAMRProfiles() {
      AudioFormatex temp;
      List<int> supportedBytesPerSec = new List<int>(new int[] { 5150, 7400 });
      List<int> supportedBytesPerSecAll = new List<int>(new int[] {
        4750, 5150, 5900, 6700, 7400, 7950, 10200, 12200 });
      List<int> supportedSamplePerSec = new List<int>(new int[] {
        8000 });

      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      temp.CbrVbr = 1;
      temp.Pass = 1;
      temp.GroupID = 0;

      // Mono only, at the single 8000 Hz rate, giving eight AMR profiles.
      for (int k = 0; k < 1; k++) { //VLC doesn't support two channels
        temp.Channels = supportChannels[k];
        for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
          temp.SamplePerSec = supportedSamplePerSec[i];

          for (int j = 0; j < supportedBytesPerSecAll.Count(); j++) {
            temp.BytesPerSec = supportedBytesPerSecAll[j];
            temp.GUIView = 1;
            // 5150 and 7400 are the two GUIView 0 entries.
            if (supportedBytesPerSec.Contains(supportedBytesPerSecAll[j])) {
              temp.GUIView = 0;
            }

            FullProfiles.Add(temp);
          }
        }
      }
    }
    /// <summary>
    /// Generates FLAC codec profiles
    /// </summary>
    private void GenerateFLACProfiles() {
      AudioFormatex temp = new AudioFormatex();
      List<int> supportedBytesPerSec = new List<int>(new int[] { 8000, 16000, 24000 });
      List<int> supportedSamplePerSec = new List<int>(new int[] {
        8000, 16000, 22050, 24000, 32000, 44100, 48000, 96000 });

      temp.CodecID = (byte)(supportCodecsGUID.Count - 1);
      temp.BitsPerSample = 16;
      // FLAC profiles are tagged 2 in the rate-mode field, unlike the other built-in codecs, which
      // use 1.
      temp.CbrVbr = 2;
      temp.Pass = 1;
      temp.GroupID = 0;

      for (int k = 0; k < 4; k++) {
        temp.Channels = supportChannels[k];

        for (int i = 0; i < supportedSamplePerSec.Count(); i++) {
          // 96000 Hz is kept only for 1 or 2 channels. That gives 8 rates for mono and stereo and
          // 7 for 6 and 8 channels, 30 profiles in all.
          if ((supportChannels[k] <= 2) || (supportedSamplePerSec[i] < 96000)) {

            temp.SamplePerSec = supportedSamplePerSec[i];
            temp.GUIView = 1;
            // The sample rate, not a bitrate, is compared with this list, so 8000, 16000 and 24000
            // Hz entries get GUIView 0.
            if (supportedBytesPerSec.Contains(supportedSamplePerSec[i])) {
              temp.GUIView = 0;
            }
            //По-странному ставим максимальный битрейт, 
            //Как будто это обязательный параметр. 
            //На самом деле это он не нужен вообще.
            temp.BytesPerSec = 10000100;

            // Every FLAC profile carries the same BytesPerSec value 10000100.
            FullProfiles.Add(temp);
          }
        }
      }
    }

    /// <summary>
    /// Generates WMA codec profiles
    /// </summary>
    private void GenerateWMAProfiles() {
      // The audio major-type GUID passed to every SDK call below.
      System.Guid WMMEDIATYPE_Audio = new System.Guid("73647561-0000-0010-8000-00AA00389B71");

      // Creates the profile manager that later calls reach through CodecInfo3;
      // GetNumberOfFormatsSupported and AddWMVFormatsToArray depend on both fields being set here
      // first.
      WMFSDKFunctions.WMCreateProfileManager(out this.ProfileManager);
      this.CodecInfo3 = (IWMCodecInfo3)this.ProfileManager;

      // Dump All WMA codecs
      int hr = S_OK;
      uint dwCodecs = 0;

      // A negative HRESULT skips WMA registration entirely, leaving only the built-in codecs.
      hr = this.CodecInfo3.GetCodecInfoCount(ref WMMEDIATYPE_Audio, out dwCodecs);
      if (!(hr < 0)) {
        for (uint dwCodec = 0; dwCodec < dwCodecs; dwCodec++) {
          bool bSupportsStreamType = false;
          byte fIsVBR = 0;
          byte dwVBRPasses = 0;

          // Detect VBR or not
          if (this.GetNumberOfFormatsSupported(ref WMMEDIATYPE_Audio, ref dwCodec, ref fIsVBR, ref dwVBRPasses) > 0) {
            bSupportsStreamType = true;
          }
          else {
            fIsVBR = 1;
            dwVBRPasses = 1;
            if (this.GetNumberOfFormatsSupported(ref WMMEDIATYPE_Audio, ref dwCodec, ref fIsVBR, ref dwVBRPasses) > 0) {
              bSupportsStreamType = true;
            }
          }
          // A codec with formats in neither mode is not registered.
          if (bSupportsStreamType) {
            System.Guid CodecId = System.Guid.Empty;

            // Both modes are enumerated whichever probe succeeded. CodecId stays Guid.Empty unless
            // at least one format passes the checks in AddWMVFormatsToArray.
            dwVBRPasses = 0;
            fIsVBR = 0;
            AddWMVFormatsToArray(ref WMMEDIATYPE_Audio, ref fIsVBR, ref dwVBRPasses, ref dwCodec, ref CodecId);
            fIsVBR = 1;
            dwVBRPasses = 1;
            AddWMVFormatsToArray(ref WMMEDIATYPE_Audio, ref fIsVBR, ref dwVBRPasses, ref dwCodec, ref CodecId);

            // Profiles were only added if CodecId was set, and they already carry index Count.
            // Registering here gives them their matching table entries.
            if (CodecId != System.Guid.Empty) {
              //wmv support
              supportCodecFormats.Add(new List<string>());
              supportCodecFormats[supportCodecsGUID.Count].Add("wmv");
              supportCodecGroups.Add(new List<string>());
              supportCodecGroupsID.Add(new List<byte>());
              supportCodecGroups[supportCodecsGUID.Count].Add("WMV");
              supportCodecGroupsID[supportCodecsGUID.Count].Add(0);
              // The GUID is appended here, after enumeration, which is why AddWMVFormatsToArray
              // tags profiles with Count rather than Count - 1.
              supportCodecsGUID.Add(CodecGUID2string(ref CodecId));

              // First call with a null buffer reads the name length into pcchName; the second call
              // fills a string of that length, and trailing NULs are trimmed.
              uint pcchName = 0;
              if (this.CodecInfo3.GetCodecName(ref WMMEDIATYPE_Audio,
                dwCodec, null, ref pcchName) == S_OK) {
                string pwszName = new string('\0', (int)pcchName);
                if (this.CodecInfo3.GetCodecName(ref WMMEDIATYPE_Audio,
                  dwCodec, pwszName, ref pcchName) == S_OK) {
                  pwszName = pwszName.TrimEnd('\0');
                  // The shortened name is used for the fallback entry below and for the Lossless
                  // test.
                  pwszName = pwszName.Replace("Windows Media Audio", "WMA");
                  // Six known subtypes get fixed display names; any other codec keeps its
                  // SDK-reported name.
                  if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_WMSP1) {
                    supportCodecsName.Add("WMA Voice");
                  }
                  else if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudioV8) {
                    supportCodecsName.Add("WMA");
                  }
                  else if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudioV9) {
                    supportCodecsName.Add("WMA Pro");
                  }
                  else if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudio_Lossless) {
                    supportCodecsName.Add("WMA Lossless");
                  }
                  else if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_MP3) {
                    supportCodecsName.Add("WM_MP3");
                  }
                  else if (CodecId == WMFSDKFunctions.WMMEDIASUBTYPE_PCM) {
                    supportCodecsName.Add("WM_PCM");
                  }
                  else {
                    supportCodecsName.Add(pwszName);
                  }
                  // The lossless flag comes from the reported name; every WMA codec gets
                  // any-bitrate 0.
                  if (pwszName.Contains("Lossless")) {
                    supportCodecsLossless.Add(1);
                  }
                  else {
                    supportCodecsLossless.Add(0);
                  }
                  supportCodecsAnyBitrate.Add(0);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the groups of media containers
    /// </summary>
    /// <returns>
    /// The list of groups of media containers which fits current
    /// profile settings
    /// </returns>
    public List<string> GetGroups() { return outlistGroups; }
    /// <summary>
    /// Gets the formats for current profile settings
    /// </summary>
    /// <returns>
    /// The format list for current profile settings
    /// </returns>
    public List<string> GetFormats() { return outlistFormats; }
    /// <summary>
    /// Gets the codecs GUIDs for current profile settings
    /// </summary>
    /// <returns>
    /// The codecs GUIDs for current profile settings
    /// </returns>
    public List<string> GetCodecsGUID() { return outlistCodecsGUID; }
    /// <summary>
    /// Gets the codecs names for current profile settings
    /// </summary>
    /// <returns>
    /// The codecs names for current profile settings
    /// </returns>
    public List<string> GetCodecsName() { return outlistCodecsName; }
    /// <summary>
    /// Gets the available channels
    /// </summary>
    /// <returns>
    /// The available channels for current profile settings
    /// </returns>
    public List<byte> GetChannels() { return outlistChannels; }
    /// <summary>
    /// Gets the samplerates
    /// </summary>
    /// <returns>
    /// The availiable sampleratas for current profile settings
    /// </returns>
    public List<int> GetSamplePerSec() { return outlistSamplePerSec; }
    /// <summary>
    /// Gets the bitrates
    /// </summary>
    /// <returns>
    /// The available bitrates for current profile settings
    /// </returns>
    public List<int> GetBytesPerSec() { return outlistBytesPerSec; }
    /// <summary>
    /// Gets the amount of bits per sample
    /// </summary>
    /// <returns>
    /// The amount of bits per sample for current profile settings
    /// </returns>
    public List<byte> GetBitsPerSample() { return outlistBitsPerSample; }
    /// <summary>
    /// Gets the flags describing type of bitrate for current profile settings
    /// </summary>
    /// <returns>
    /// The flags describing type of bitrate for current profile settings
    /// </returns>
    public List<byte> GetCbrVbr() { return outlistCbrVbr; }
    /// <summary>
    /// Gets the passes for current profile settings
    /// </summary>
    /// <returns>
    /// The passes for current profile settings
    /// </returns>
    public List<byte> GetPass() { return outlistPass; }

    /// <summary>
    /// Sets the default properties.
    /// </summary>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    public bool SetDefaultProperties() {
      // Empty strings and zeros disable the matching checks in SetFilter, apart from the GUIView
      // rule for any-bitrate codecs.
      propGroup = "";
      propFormat = "";
      propCodecsGUID = "";
      propCodecsName = "";
      propChannels = 0;
      propSamplePerSec = 0;
      propBytesPerSec = 0;
      propBitsPerSample = 0;
      propCbrVbr = 0;
      propPass = 0;
      propGUIView = 0;
      // Always returns true.
      return true;
    }
    /// <summary>
    /// Sets the filter for all formats and descriptions
    /// </summary>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    ///
    /// <remarks>
    ///  This function fills in all of the out lists.
    ///  </remarks>
    public bool SetFilter() {
      // All ten out lists are emptied first, so each call reflects only the current property
      // values.
      outlistGroups.Clear();
      outlistFormats.Clear();
      outlistCodecsGUID.Clear();
      outlistCodecsName.Clear();
      outlistChannels.Clear();
      outlistSamplePerSec.Clear();
      outlistBytesPerSec.Clear();
      outlistBitsPerSample.Clear();
      outlistCbrVbr.Clear();
      outlistPass.Clear();

      // Each profile is tested against every set property; any mismatch skips it, and a match adds
      // its values to the out lists.
      for (int i = 0; i < FullProfiles.Count(); i++) {
        AudioFormatex buf = FullProfiles[i];
        // The codec's list of groups, used both for the group test and to fill outlistGroups when
        // no group is set.
        List<string> group = supportCodecGroups[buf.CodecID];
        byte lGroupID = 0;

        if (propGroup.Length > 0) {
          // Looks up the group's position in this codec's list; a codec that does not list the
          // group drops all its profiles.
          int id = group.IndexOf(propGroup);

          if (id < 0) { continue; }
          List<byte> codecGroupsID = supportCodecGroupsID[buf.CodecID];
          // Converts the position into the variant number. For example propGroup "FLV" gives
          // variant 1 for MP3, so only its 44100, 22050 and 11025 Hz profiles pass; AAC gives
          // variant 0, and AC3, which does not list FLV, is skipped.
          lGroupID = codecGroupsID[id];
        }

        // Without a group filter lGroupID stays 0, so variant 1 and 2 profiles never appear.
        if (buf.GroupID == lGroupID) {
          List<string> codecFormats = supportCodecFormats[buf.CodecID];
          if (propFormat.Length > 0) {
            if (!codecFormats.Contains(propFormat)) {
              continue;
            }
            else if ((buf.CodecID == 0) && (propFormat.Contains("mp4"))) {
              if (buf.SamplePerSec <= 12000) {
                continue;
              }
            }
            else if ((propFormat.Contains("swf")) && (!((buf.SamplePerSec == 44100) || (buf.SamplePerSec == 22050) || (buf.SamplePerSec == 11025)))) {
              // Reached only when the mp4 rule above did not apply; for "swf" only 44100, 22050
              // and 11025 Hz profiles are kept.
              continue;
            }
          }
          // GUID and name are compared exactly against the codec's registered strings.
          if (propCodecsGUID.Length > 0) {
            if (supportCodecsGUID[buf.CodecID] != propCodecsGUID) {
              continue;
            }
          }
          if (propCodecsName.Length > 0) {
            if (supportCodecsName[buf.CodecID] != propCodecsName) {
              continue;
            }
          }
          if (propChannels > 0) {
            if (buf.Channels != propChannels) {
              continue;
            }
          }
          if (propSamplePerSec != 0) {
            if (buf.SamplePerSec != propSamplePerSec) {
              continue;
            }
          }
          if (propBytesPerSec != 0) {
            if (buf.BytesPerSec != propBytesPerSec) {
              continue;
            }
          }
          if (propBitsPerSample > 0) {
            if (buf.BitsPerSample != propBitsPerSample) {
              continue;
            }
          }
          if (propCbrVbr > 0) {
            if (buf.CbrVbr != propCbrVbr) {
              continue;
            }
          }
          if (propPass > 0) {
            if (buf.Pass != propPass) {
              continue;
            }
          }
          // For any-bitrate codecs GUIView is always compared, so with the property at 0 only
          // their GUIView 0 entries, the maximum-rate ones, pass.
          if ((propGUIView > 0) || (supportCodecsAnyBitrate[buf.CodecID] == 1)) {
            if (buf.GUIView != propGUIView) {
              continue;
            }
          }
          // With no group set, every group of the codec is offered; otherwise only the requested
          // one.
          if (propGroup.Length == 0) {
            for (int j = 0; j < group.Count(); j++) {
              if (!outlistGroups.Contains(group[j])) {
                outlistGroups.Add(group[j]);
              }
            }
          }
          else {
            if (!outlistGroups.Contains(propGroup)) {
              outlistGroups.Add(propGroup);
            }
          }
          if (propFormat.Length == 0) {
            for (int j = 0; j < codecFormats.Count(); j++) {
              if (!outlistFormats.Contains(codecFormats[j])) {
                outlistFormats.Add(codecFormats[j]);
              }
            }
          }
          else {
            if (!outlistFormats.Contains(propFormat)) {
              outlistFormats.Add(propFormat);
            }
          }
          // Distinct values only; codec GUIDs and names keep first-seen order, which follows
          // registration order, since they are not sorted below.
          if (!outlistCodecsGUID.Contains(supportCodecsGUID[buf.CodecID]))
            outlistCodecsGUID.Add(supportCodecsGUID[buf.CodecID]);
          if (!outlistCodecsName.Contains(supportCodecsName[buf.CodecID]))
            outlistCodecsName.Add(supportCodecsName[buf.CodecID]);
          if (!outlistChannels.Contains(buf.Channels))
            outlistChannels.Add(buf.Channels);
          if (!outlistSamplePerSec.Contains(buf.SamplePerSec))
            outlistSamplePerSec.Add(buf.SamplePerSec);
          if (!outlistBytesPerSec.Contains(buf.BytesPerSec))
            outlistBytesPerSec.Add(buf.BytesPerSec);
          if (!outlistBitsPerSample.Contains(buf.BitsPerSample))
            outlistBitsPerSample.Add(buf.BitsPerSample);
          if (!outlistCbrVbr.Contains(buf.CbrVbr))
            outlistCbrVbr.Add(buf.CbrVbr);
          if (!outlistPass.Contains(buf.Pass))
            outlistPass.Add(buf.Pass);
        }
      }
      // The remaining lists are sorted: strings in default order, numbers ascending.
      outlistGroups.Sort();
      outlistFormats.Sort();
      outlistChannels.Sort();
      outlistSamplePerSec.Sort();
      outlistBytesPerSec.Sort();
      outlistBitsPerSample.Sort();
      outlistCbrVbr.Sort();
      outlistPass.Sort();
      return true;
    }

    /// <summary>
    /// Returns the lossless flag of the first registered codec whose GUID string contains the
    /// argument as a substring, comparing case-sensitively. For example "flac" finds the FLAC entry
    /// and returns true. With no match it returns false.
    /// </summary>
    public bool isLossless(string CodecGUID) {
      for (int i = 0; i < supportCodecsGUID.Count(); i++) {
        if (supportCodecsGUID[i].Contains(CodecGUID)) {
          if (supportCodecsLossless[i] == 0) {
            return false;
          }
          else {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Same substring lookup as isLossless, reading supportCodecsAnyBitrate instead; only the AAC
    /// entry returns true.
    /// </summary>
    public bool isAnyBitrate(string CodecGUID) {
      for (int i = 0; i < supportCodecsGUID.Count(); i++) {
        if (supportCodecsGUID[i].Contains(CodecGUID)) {
          if (supportCodecsAnyBitrate[i] == 0) {
            return false;
          }
          else {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Puts the codec enumeration into CBR or VBR mode before formats are counted or read. Returns
    /// E_INVALIDARG for a null interface, otherwise the last HRESULT.
    /// </summary>
    public int SetCodecVBRSettings(ref IWMCodecInfo3 pCodecInfo3,
      ref System.Guid guidCodecType, ref uint dwCodecIndex, ref byte fIsVBR, ref byte dwVBRPasses) {
      if (pCodecInfo3 == null) {
        return E_INVALIDARG;
      }
      // Writes the VBR flag as a four-byte BOOL setting.
      int hr = pCodecInfo3.SetCodecEnumerationSetting(ref guidCodecType, dwCodecIndex, g_wszVBREnabled, WMT_ATTR_DATATYPE.WMT_TYPE_BOOL, System.BitConverter.GetBytes((int)fIsVBR), 4);
      if (hr < 0) {
        // A failure is forgiven only when CBR was requested and the codec reports the property as
        // unsupported; any VBR failure or other error is returned as is.
        if ((fIsVBR != 0) || (NS_E_UNSUPPORTED_PROPERTY != hr)) {
          return hr;
        }
        hr = S_OK;
      }
      // The pass count is written only in VBR mode, as a four-byte DWORD.
      if (0 != fIsVBR) {
        hr = pCodecInfo3.SetCodecEnumerationSetting(ref guidCodecType, dwCodecIndex, g_wszNumPasses, WMT_ATTR_DATATYPE.WMT_TYPE_DWORD, System.BitConverter.GetBytes((int)dwVBRPasses), 4);
      }
      return hr;
    }

    /// <summary>
    /// Applies the mode, then counts the codec's formats in that mode; any failing step yields 0,
    /// which callers treat as no support.
    /// </summary>
    private uint GetNumberOfFormatsSupported(ref System.Guid guidStreamType, ref uint dwCodecIndex, ref byte fIsVBR, ref byte dwNumPasses) {
      int hr;
      uint dwNumFormats = 0;

      hr = this.SetCodecVBRSettings(ref this.CodecInfo3, ref guidStreamType, ref dwCodecIndex, ref fIsVBR, ref dwNumPasses);
      if (hr >= 0) {
        hr = this.CodecInfo3.GetCodecFormatCount(ref guidStreamType, dwCodecIndex, out dwNumFormats);
      }

      if (hr < 0) {
        return 0;
      }

      return dwNumFormats;
    }

    private int AddWMVFormatsToArray(ref System.Guid guidStreamType,
      ref byte fIsVBR, ref byte dwNumVBRPasses, ref uint dwCodecIndex,
      ref System.Guid guidCodecType) {
      int hr = S_OK;
      // The count call also leaves the codec in the requested mode, which the GetCodecFormat calls
      // below rely on.
      uint dwNumFormats = this.GetNumberOfFormatsSupported(ref guidStreamType, ref dwCodecIndex, ref fIsVBR, ref dwNumVBRPasses);
      uint dwFormat;

      for (dwFormat = 0; dwFormat < dwNumFormats; dwFormat++) {
        IWMStreamConfig pConfigTemp;

        // Formats that fail to load are skipped, and the loop goes on to the next index.
        hr = this.CodecInfo3.GetCodecFormat(ref guidStreamType, dwCodecIndex, dwFormat, out pConfigTemp);
        if (hr >= 0) {
          IWMMediaProps pProps = (IWMMediaProps)pConfigTemp;
          uint dwMediaTypeSize = 0;

          // First call with a zero pointer reads the media type size, which sizes the buffer
          // below.
          hr = pProps.GetMediaType(System.IntPtr.Zero, ref dwMediaTypeSize);

          System.IntPtr ptrMediaType = System.IntPtr.Zero;
          try {
            ptrMediaType = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dwMediaTypeSize);
            pProps.GetMediaType(ptrMediaType, ref dwMediaTypeSize);

            WM_MEDIA_TYPE pMediaType = (WM_MEDIA_TYPE)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrMediaType, typeof(WM_MEDIA_TYPE));
            // The audio wave format is read through the pointer held in the media type's format
            // field.
            WAVEFORMATEX pwfx = (WAVEFORMATEX)System.Runtime.InteropServices.Marshal.PtrToStructure(pMediaType.pbFormat, typeof(WAVEFORMATEX));

            AudioFormatex temp;
            // Count, not Count - 1, because GenerateWMAProfiles appends this codec's GUID only
            // after enumeration.
            temp.CodecID = (byte)supportCodecsGUID.Count;
            temp.BitsPerSample = (byte)pwfx.wBitsPerSample;
            // Rate mode becomes 1 for CBR and 2 for VBR.
            temp.CbrVbr = (byte)(fIsVBR + 1);
            temp.GroupID = 0;
            // Pass stays 1 unless more than one VBR pass was requested; the calls from
            // GenerateWMAProfiles request 0 or 1.
            if (dwNumVBRPasses > 1) {
              temp.Pass = (byte)(dwNumVBRPasses + 1);
            }
            else {
              temp.Pass = 1;
            }
            temp.GUIView = 1;

            temp.Channels = (byte)pwfx.nChannels;
            temp.SamplePerSec = pwfx.nSamplesPerSec;
            if (fIsVBR == 0) {
              // Average bytes per second divided by block align, in integer division, must reach
              // 5, or 3 when the average is below 4000. For example 16000 with block align 4000
              // gives 4 and is skipped.
              if ((pwfx.nAvgBytesPerSec / pwfx.nBlockAlign) >= (pwfx.nAvgBytesPerSec >= 4000 ? 5 : 3)) {
                // Stores eight times the byte rate, so an average of 16000 becomes 128000.
                temp.BytesPerSec = pwfx.nAvgBytesPerSec * 8;
                // Only values strictly between 1000 and 2000000 are kept, and only a kept format
                // records the codec subtype.
                if ((temp.BytesPerSec > 1000) && (temp.BytesPerSec < 2000000)) {
                  guidCodecType = pMediaType.subtype;
                  FullProfiles.Add(temp);
                }
              }
            }
            else {
              // In VBR mode only formats whose average byte rate equals int.MaxValue - 155 are
              // kept.
              if (pwfx.nAvgBytesPerSec == int.MaxValue - 155) {
                // For that value this works out to 100 + 10000000 = 10000100, the same figure FLAC
                // profiles carry.
                temp.BytesPerSec = pwfx.nAvgBytesPerSec - (int.MaxValue - 255) + 10000000;
                guidCodecType = pMediaType.subtype;
                FullProfiles.Add(temp);
              }
            }
          }
          finally {
            // The native buffer is freed and the COM object released even if marshaling throws.
            if (ptrMediaType != System.IntPtr.Zero) {
              System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrMediaType);
            }
            System.Runtime.InteropServices.Marshal.ReleaseComObject(pProps);
          }
        }
      }
      // Returns the HRESULT of the last format lookup; callers ignore it.
      return hr;
    }

    /// <summary>
    /// Maps the six known subtypes to their constant names, which become the codec GUID strings
    /// seen by SetFilter and isLossless.
    /// </summary>
    private string CodecGUID2string(ref System.Guid guid) {
      if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_WMSP1) {
        return "WMMEDIASUBTYPE_WMSP1";
      }
      else if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudioV8) {
        return "WMMEDIASUBTYPE_WMAudioV8";
      }
      else if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudioV9) {
        return "WMMEDIASUBTYPE_WMAudioV9";
      }
      else if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_WMAudio_Lossless) {
        return "WMMEDIASUBTYPE_WMAudio_Lossless";
      }
      else if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_MP3) {
        return "WMMEDIASUBTYPE_MP3";
      }
      else if (guid == WMFSDKFunctions.WMMEDIASUBTYPE_PCM) {
        return "WMMEDIASUBTYPE_PCM";
      }
      // Any other subtype uses the Guid's default string form.
      return guid.ToString();
    }

    /// <summary>
    /// Set by GenerateWMAProfiles during construction.
    /// </summary>
    private IWMProfileManager ProfileManager;

    /// <summary>
    /// The same object as ProfileManager, viewed through the codec enumeration interface used by
    /// all the WMA helpers.
    /// </summary>
    private IWMCodecInfo3 CodecInfo3;

    /// <summary>
    /// The one failure SetCodecVBRSettings tolerates when CBR is requested.
    /// </summary>
    private const int NS_E_UNSUPPORTED_PROPERTY = unchecked((int)0xC00D0BCD);

    private const int E_INVALIDARG = unchecked((int)0x80070057);

    private const int S_OK = 0;

    /// <summary>
    /// Setting names passed to SetCodecEnumerationSetting for the VBR flag and the pass count.
    /// </summary>
    private const string g_wszVBREnabled = "_VBRENABLED";
    private const string g_wszNumPasses = "_PASSESUSED";
  }
}
