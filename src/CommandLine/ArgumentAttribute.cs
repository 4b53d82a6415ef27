using System;

namespace CommandLine {
  /// <summary>
  /// Marks a field that the Parser fills from the command line.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ArgumentAttribute : Attribute {
    private ArgumentType m_type;
    private string m_strHelpText;

    /// Default constructor.
    /// <param name="type">Argument type</param>
    public ArgumentAttribute(ArgumentType type) {
      m_type = type;
      m_strHelpText = "";
    }

    /// <summary>
    /// How often the argument may be given.
    /// </summary>
    public ArgumentType Type {
      get { return m_type; }
    }

    /// <summary>
    /// Text shown for the argument in the usage line.
    /// </summary>
    public string HelpText {
      get { return m_strHelpText; }
      set { m_strHelpText = value; }
    }
  }
}
