using System;

namespace CommandLine {
  /// <summary>
  /// How often an argument may be given on the command line.
  /// </summary>
  public enum ArgumentType {
    /// The argument may be left out or given once.
    AtMostOnce,
  }
}
