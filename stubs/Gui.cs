// Stand-in for Unity's immediate-mode GUI and screen: nothing is rendered, GUI.Label keeps the
// labels that the last OnGUI drew for the host to print.
using System.Collections.Generic;

namespace UnityEngine;

public enum TextAnchor { MiddleCenter = 4 }

public enum FontStyle { Normal, Bold }

public class GUIStyle
{
    public GUIStyle()
    {
    }

    public GUIStyle(GUIStyle other)
    {
        alignment = other.alignment;
        fontStyle = other.fontStyle;
        richText = other.richText;
        fontSize = other.fontSize;
    }

    public TextAnchor alignment { get; set; }
    public FontStyle fontStyle { get; set; }
    public bool richText { get; set; }
    public int fontSize { get; set; }
}

public class GUISkin
{
    public GUIStyle label { get; } = new();
}

public static class GUI
{
    /// <summary>For the host: the text of each label the last OnGUI drew, in order.</summary>
    public static readonly List<string> Labels = new();

    public static GUISkin skin { get; } = new();
    public static Color color { get; set; } = new(1f, 1f, 1f, 1f);

    public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
}

public static class Screen
{
    public static int width => 1920;
    public static int height => 1080;
}
