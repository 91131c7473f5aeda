/*
 * Reads Name=value arguments, sets the IAudioProfile property each one names through reflection,
 * and then calls SetFilter once. It then prints every list of the filtered catalogue and, for each
 * listed codec GUID, whether that codec is lossless and whether it takes any bitrate. The first
 * argument without '=', or one whose name matches no property, stops the run with exit code 1
 * before any filtering.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace RalreRia {
  /// <summary>
  /// Sets the catalogue's filter from Name=value arguments and prints what it allows
  /// </summary>
  public static class Example {
    public static int Main(string[] args) {
      IAudioProfile audio = new AudioProfile();

      foreach (string arg in args) {
        // A count of 2 keeps any later '=' inside the value, so "Format=a=b" splits into "Format"
        // and "a=b".
        string[] pair = arg.Split(new[] { '=' }, 2);
        // GetProperty matches the exact, case-sensitive property name, as in "SamplePerSec=44100".
        PropertyInfo property = pair.Length == 2 ? typeof(IAudioProfile).GetProperty(pair[0]) : null;
        if (property == null) {
          Console.Error.WriteLine("No filter property is named by " + arg);
          return 1;
        }
        // ChangeType parses the text into the property's type, so "Channels=300" throws for a byte
        // property instead of wrapping.
        property.SetValue(audio, Convert.ChangeType(pair[1], property.PropertyType));
      }
      // Runs after all arguments are applied, because the printed lists come only from this call.
      audio.SetFilter();

      Print("Groups", audio.GetGroups());
      Print("Formats", audio.GetFormats());
      Print("CodecsGUID", audio.GetCodecsGUID());
      Print("CodecsName", audio.GetCodecsName());
      Print("Channels", audio.GetChannels());
      Print("SamplePerSec", audio.GetSamplePerSec());
      Print("BytesPerSec", audio.GetBytesPerSec());
      Print("BitsPerSample", audio.GetBitsPerSample());
      Print("CbrVbr", audio.GetCbrVbr());
      Print("Pass", audio.GetPass());
      foreach (string guid in audio.GetCodecsGUID()) {
        Console.WriteLine("{0}: lossless {1}, any bitrate {2}", guid,
          audio.isLossless(guid) ? "yes" : "no", audio.isAnyBitrate(guid) ? "yes" : "no");
      }
      return 0;
    }

    /// <summary>
    /// Prints a list on a line of its own, after its name
    /// </summary>
    private static void Print(string name, IEnumerable list) {
      Console.WriteLine(name + ": " + string.Join(", ", list.Cast<object>()));
    }
  }
}
