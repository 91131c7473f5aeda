using System.Collections.Generic;

namespace RalreRia {
  /// <summary>
  /// The catalogue of audio profiles: a filter set through the properties, and the lists of
  /// what the matching profiles allow
  /// </summary>
  public interface IAudioProfile {
    /// <summary>
    /// Gets or sets the group of media containers
    /// </summary>
    string Group { get; set; }
    /// <summary>
    /// Gets or sets the format
    /// </summary>
    string Format { get; set; }
    /// <summary>
    /// Gets or sets the codec GUID
    /// </summary>
    string CodecsGUID { get; set; }
    /// <summary>
    /// Gets or sets the codec name
    /// </summary>
    string CodecsName { get; set; }
    /// <summary>
    /// Gets or sets the number of channels
    /// </summary>
    byte Channels { get; set; }
    /// <summary>
    /// Gets or sets the sampling rate in Hz
    /// </summary>
    int SamplePerSec { get; set; }
    /// <summary>
    /// Gets or sets the bitrate
    /// </summary>
    int BytesPerSec { get; set; }
    /// <summary>
    /// Gets or sets the amount of bits per sample
    /// </summary>
    byte BitsPerSample { get; set; }
    /// <summary>
    /// Gets or sets the type of bitrate
    /// </summary>
    byte CbrVbr { get; set; }
    /// <summary>
    /// Gets or sets the pass
    /// </summary>
    byte Pass { get; set; }
    /// <summary>
    /// Gets or sets the flag for WEB/GUI views formats
    /// </summary>
    byte GUIView { get; set; }

    /// <summary>
    /// Clears every filter setting
    /// </summary>
    bool SetDefaultProperties();
    /// <summary>
    /// Fills the out lists from the profiles that match the filter
    /// </summary>
    bool SetFilter();

    /// <summary>
    /// Gets the groups of media containers
    /// </summary>
    List<string> GetGroups();
    /// <summary>
    /// Gets the formats
    /// </summary>
    List<string> GetFormats();
    /// <summary>
    /// Gets the codecs GUIDs
    /// </summary>
    List<string> GetCodecsGUID();
    /// <summary>
    /// Gets the codecs names
    /// </summary>
    List<string> GetCodecsName();
    /// <summary>
    /// Gets the channels
    /// </summary>
    List<byte> GetChannels();
    /// <summary>
    /// Gets the samplerates
    /// </summary>
    List<int> GetSamplePerSec();
    /// <summary>
    /// Gets the bitrates
    /// </summary>
    List<int> GetBytesPerSec();
    /// <summary>
    /// Gets the amount of bits per sample
    /// </summary>
    List<byte> GetBitsPerSample();
    /// <summary>
    /// Gets the flags describing type of bitrate
    /// </summary>
    List<byte> GetCbrVbr();
    /// <summary>
    /// Gets the passes
    /// </summary>
    List<byte> GetPass();

    /// <summary>
    /// Tells whether the codec of the given GUID is lossless
    /// </summary>
    bool isLossless(string CodecGUID);
    /// <summary>
    /// Tells whether the codec of the given GUID takes any bitrate
    /// </summary>
    bool isAnyBitrate(string CodecGUID);
  }
}
