/*
 * Marks fields as default command-line arguments, passing the given argument type to
 * ArgumentAttribute.
 */
using System;

namespace CommandLine {
  [AttributeUsage(AttributeTargets.Field)]
  public class DefaultArgumentAttribute : ArgumentAttribute {
    /// Default constructor.
    /// <param name="type">Argument type</param>
    public DefaultArgumentAttribute(ArgumentType type) 
      : base(type) {
    }
  }
}
