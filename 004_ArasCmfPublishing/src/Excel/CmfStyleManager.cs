/*
 * Turns CmfStyle values into cell format indices in a spreadsheet stylesheet, reusing matching
 * entries and appending new ones. A request first resolves a font, a fill and a border index, then
 * finds or creates the cell format that combines them with a number format and alignment. Every
 * lookup scans its collection in order and compares whole XML, so the returned index is the
 * position of the first exact match. The stylesheet is shared state that each call may grow, and
 * it is saved after every request.
 */
using System.Globalization;

namespace Aras.Cmf.Publishing.Excel;

using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;
using Core;

/// <summary>
/// Every method works on the one stylesheet passed to the constructor, so the indices it returns
/// are valid only in that stylesheet.
/// </summary>
internal class CmfStyleManager
{
    private readonly Stylesheet _stylesheet;
    /// <summary>
    /// Maps a number format name to a built-in Excel format id; 14 is the built-in short date
    /// format, and any name not listed gets id 0.
    /// </summary>
    private readonly Dictionary<string, UInt32> _numberFormatDictionary = new Dictionary<string, UInt32>
    {
        {"date", 14}
    };

    public CmfStyleManager(Stylesheet stylesheet)
    {
        this._stylesheet = stylesheet;
    }

    /// <summary>
    /// Same as the two-argument overload with no number format, so id 0 is used.
    /// </summary>
    public UInt32 GetStyleIndex(CmfStyle cmfStyle)
    {
        return GetStyleIndex(cmfStyle, null);
    }

    /// <summary>
    /// The font, fill and border must be resolved first because the cell format is matched on their
    /// indices.
    /// </summary>
    public UInt32 GetStyleIndex(CmfStyle cmfStyle, string numberFormat)
    {
        uint fontIndex = GetFontIndex(cmfStyle);
        uint fillIndex = GetFillIndex(cmfStyle);
        uint borderIndex = GetBorderIndex(cmfStyle);
        uint styleFormatIndex = GetStyleFormatIndex(fontIndex, fillIndex, borderIndex, cmfStyle, numberFormat);
        // Saves on each call, even when every index was an existing entry.
        this._stylesheet.Save();
        return styleFormatIndex;
    }

    private UInt32 GetBorderIndex(CmfStyle cmfStyle)
    {
        // With no border color, index 0 is used, which is the stylesheet's first border, and the
        // cell format is then marked as not applying a border.
        if (String.IsNullOrEmpty(cmfStyle.borderColor))
        {
            return 0;
        }

        var borders = this._stylesheet.Borders.Elements<Border>();
        // Every "#" becomes "ff", so "#1F4E79" gives the ARGB value "ff1F4E79" with an opaque
        // alpha.
        var color = cmfStyle.borderColor.Replace("#", "ff");
        Border border = new Border
        {
            BottomBorder = new BottomBorder
            {
                Color = new Color()
                {
                    Rgb = color
                },
                Style = BorderStyleValues.Thin
            },
            LeftBorder = new LeftBorder
            {
                Color = new Color()
                {
                    Rgb = color
                },
                Style = BorderStyleValues.Thin
            },
            TopBorder = new TopBorder
            {
                Color = new Color()
                {
                    Rgb = color
                },
                Style = BorderStyleValues.Thin
            },
            RightBorder = new RightBorder
            {
                Color = new Color()
                {
                    Rgb = color
                },
                Style = BorderStyleValues.Thin
            }
        };

        // A position counter is needed because the scan returns where the match sits, not the
        // element itself.
        UInt32 index = 0;
        string outerXmlBorder = border.OuterXml;
        foreach (var b in borders)
        {
            if (b.OuterXml == outerXmlBorder)
            {
                return index;
            }

            index++;
        }

        // The new index is Count - 1, which points at the appended border only if Count already
        // equalled the number of borders.
        this._stylesheet.Borders.Append(border);
        this._stylesheet.Borders.Count++;
        return (UInt32)this._stylesheet.Borders.Count - 1;
    }

    private UInt32 GetStyleFormatIndex(UInt32 fontIndex, UInt32 fillIndex, UInt32 borderIndex, CmfStyle cmfStyle,
        string numberFormat)
    {
        var cellFormats = this._stylesheet.CellFormats.Elements<CellFormat>();
        uint numberFormatId = 0;
        // TryGetValue sets numberFormatId to 0 when the name is not found, so an unknown name
        // behaves like no number format.
        var hasCustomNumberFormat = !String.IsNullOrEmpty(numberFormat) &&
                                    this._numberFormatDictionary.TryGetValue(numberFormat, out numberFormatId);

        // Only exact lowercase "left" and "right" are recognised; null or any other value centres
        // the text.
        HorizontalAlignmentValues horizontalAlign = cmfStyle.textAlign switch
        {
            "left" => HorizontalAlignmentValues.Left,
            "right" => HorizontalAlignmentValues.Right,
            _ => HorizontalAlignmentValues.Center
        };
        UInt32 i = 0;


        // Index 0 means no fill or border was asked for, so the matching Apply flag must be false.
        bool hasFill = fillIndex != 0;
        bool hasBorder = borderIndex != 0;

        foreach (CellFormat cf in cellFormats)
        {
            // Each id and its Apply flag must both match; vertical alignment is not compared.
            if (cf.FontId == fontIndex
                && cf.ApplyFont == true
                && cf.FillId == fillIndex
                && cf.ApplyFill == hasFill
                && cf.NumberFormatId == numberFormatId
                && cf.ApplyNumberFormat == hasCustomNumberFormat
                && cf.BorderId == borderIndex
                && cf.ApplyBorder == hasBorder)
            {
                // A format with no horizontal alignment never matches, so a new one is appended
                // instead.
                if (cf.Alignment?.Horizontal != null && cf.Alignment.Horizontal.Value == horizontalAlign)
                {
                    return i;
                }
            }

            i++;
        }

        // ApplyAlignment is always true because every new format carries an alignment.
        CellFormat cellFormat = this._stylesheet.CellFormats.AppendChild(new CellFormat()
        {
            FontId = fontIndex,
            FillId = fillIndex,
            BorderId = borderIndex,
            NumberFormatId = numberFormatId,
            ApplyFont = true,
            ApplyFill = hasFill,
            ApplyBorder = hasBorder,
            ApplyNumberFormat = hasCustomNumberFormat,
            ApplyAlignment = true,
        });
        // Every new format centres its text vertically, whatever horizontal alignment was asked
        // for.
        cellFormat.AppendChild(new Alignment()
        {
            Vertical = VerticalAlignmentValues.Center,
            Horizontal = horizontalAlign,
        });
        // Count must be raised by hand so the index on the next line points at the new format.
        this._stylesheet.CellFormats.Count++;

        return (UInt32)this._stylesheet.CellFormats.Count - 1;
    }

    private UInt32 GetFillIndex(CmfStyle cmfStyle)
    {
        var fills = this._stylesheet.Fills.Elements<Fill>();
        UInt32 index = 0;

        // Index 0 is the stylesheet's first fill and stands for no background.
        if (String.IsNullOrEmpty(cmfStyle.backgroundColor))
        {
            return 0;
        }

        var color = cmfStyle.backgroundColor.Replace("#", "ff");
        Fill fill = new Fill
        {
            PatternFill = new PatternFill
            {
                PatternType = PatternValues.Solid,
                ForegroundColor = new ForegroundColor()
                {
                    Rgb = color
                },
            }
        };
        // Comparing the whole XML means only a solid fill with the same color string matches;
        // "ff1f4e79" and "ff1F4E79" count as different fills.
        var testXml = fill.OuterXml;
        foreach (var b in fills)
        {
            if (b.OuterXml == testXml)
            {
                return index;
            }

            index++;
        }

        this._stylesheet.Fills.Append(fill);
        this._stylesheet.Fills.Count++;
        return (UInt32)this._stylesheet.Fills.Count - 1;
    }


    private UInt32 GetFontIndex(CmfStyle cmfStyle)
    {
        var fonts = this._stylesheet.Fonts.Elements<Font>();

        UInt32 index = 0;
        // An empty font is still looked up, so a style with no font settings reuses an existing
        // empty font if there is one.
        Font font = new Font();


        if (!String.IsNullOrEmpty(cmfStyle.textColor))
        {
            font.Color = new Color()
            {
                Rgb = cmfStyle.textColor.Replace("#", "ff")
            };
        }


        if (!String.IsNullOrEmpty(cmfStyle.fontFamily))
        {
            font.FontName = new FontName()
            {
                Val = cmfStyle.fontFamily
            };
        }

        if (!String.IsNullOrEmpty(cmfStyle.fontSize)
            && double.TryParse(
                cmfStyle.fontSize.Trim().TrimEnd("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ%".ToCharArray()),
                NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedFontSize))
        {
            // Accepts a fractional size such as "10.5" and ignores a trailing unit such as "10px";
            // a size that cannot be read is left unset.
            font.FontSize = new FontSize()
            {
                Val = parsedFontSize
            };
        }

        // These string comparisons are case-sensitive, so "Bold" or "Italic" set nothing.
        if (cmfStyle.fontWeight == "bold")
        {
            font.Bold = new Bold()
            {
                Val = true
            };
        }

        if (cmfStyle.textDecoration == "underline")
        {
            font.Underline = new Underline()
            {
                Val = UnderlineValues.Single
            };
        }

        if (cmfStyle.fontStyle == "italic")
        {
            font.Italic = new Italic()
            {
                Val = true
            };
        }

        // An existing font matches only if its XML is identical, so any extra child such as a font
        // family makes it a different font.
        var testXml = font.OuterXml;
        foreach (var b in fonts)
        {
            if (b.OuterXml == testXml)
            {
                return index;
            }

            index++;
        }

        this._stylesheet.Fonts.Append(font);
        this._stylesheet.Fonts.Count++;
        return (UInt32)this._stylesheet.Fonts.Count - 1;
    }
}
