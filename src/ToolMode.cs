using System;

namespace XamlView
{
    /// <summary>
    /// Interactive tool modes of the ViewportUI, picked by the Translate, Rotate and Scale
    /// buttons.
    /// </summary>
    public enum ToolMode
    {
        Translate,
        Rotate,
        Scale,
    }
}
