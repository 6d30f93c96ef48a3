/*
 * Describes how one map character is drawn: a fill colour with its brush, and optionally the
 * character itself in a text colour, which the four-argument constructor turns on.
 */
using System;
using System.Drawing;

public class MapData
{
    public char Char;
    public string CharString = "";
    public string DisplayAs;
    public Color DisplayColor;
    public SolidBrush DisplayColorBrush;
    /// <summary>
    /// Stays false from the three-argument constructor, which leaves CharString empty and TextColor
    /// and TextColorBrush unset.
    /// </summary>
    public bool ShowChar = false;
    public Color TextColor;
    public SolidBrush TextColorBrush;

    public MapData(char Char, string DisplayAs, Color DisplayColor)
    {
        this.Char = Char;
        this.DisplayAs = DisplayAs;
        this.DisplayColor = DisplayColor;
        this.DisplayColorBrush = new SolidBrush(this.DisplayColor);
    }

    public MapData(char Char, string DisplayAs, Color DisplayColor, Color TextColor)
    {
        this.Char = Char;
        this.CharString = this.Char.ToString();
        this.DisplayAs = DisplayAs;
        this.DisplayColor = DisplayColor;
        this.TextColor = TextColor;
        this.ShowChar = true;
        this.DisplayColorBrush = new SolidBrush(this.DisplayColor);
        this.TextColorBrush = new SolidBrush(this.TextColor);
    }

    public override string ToString()
    {
        // For example, Char 'W' with DisplayAs "Wall" gives "Wall (W)".
        return DisplayAs + " (" + Char + ")";
    }
}
