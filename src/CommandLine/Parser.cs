using System;
using System.Reflection;

namespace CommandLine {
  /// <summary>
  /// Fills the fields of a destination object from command line arguments.
  /// </summary>
  public static class Parser {
    /// <summary>
    /// Sets the destination's field that carries DefaultArgumentAttribute from the positional
    /// arguments. On an error, writes what is wrong and the usage to the console and returns
    /// false.
    /// </summary>
    public static bool ParseArgumentsWithUsage(string[] arguments, object destination) {
      FieldInfo defaultField = null;
      DefaultArgumentAttribute defaultAttribute = null;
      foreach (FieldInfo field in destination.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        object[] attributes = field.GetCustomAttributes(typeof(DefaultArgumentAttribute), false);
        if (attributes.Length > 0) {
          defaultField = field;
          defaultAttribute = (DefaultArgumentAttribute)attributes[0];
          break;
        }
      }

      int nValues = 0;
      foreach (string strArgument in arguments) {
        if (defaultField == null) {
          Console.WriteLine("Unrecognized command line argument '" + strArgument + "'");
          return false;
        }
        // AtMostOnce takes a single value; a second one is an error.
        if (nValues > 0 && defaultAttribute.Type == ArgumentType.AtMostOnce) {
          Console.WriteLine("Duplicate '" + defaultField.Name + "' argument '" + strArgument + "'");
          Console.WriteLine(Usage(defaultField, defaultAttribute));
          return false;
        }
        defaultField.SetValue(destination, strArgument);
        nValues++;
      }
      return true;
    }

    /// <summary>
    /// The usage line for the default argument, from the field's name and help text.
    /// </summary>
    private static string Usage(FieldInfo field, ArgumentAttribute attribute) {
      string strUsage = "Usage: [<" + field.Name + ">]";
      if (!String.IsNullOrEmpty(attribute.HelpText)) {
        strUsage += Environment.NewLine + "    <" + field.Name + ">  " + attribute.HelpText;
      }
      return strUsage;
    }
  }
}
