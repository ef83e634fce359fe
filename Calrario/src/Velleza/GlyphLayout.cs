/*
 * Breaks a string into runs of whitespace and runs of other characters, measures each run with a
 * Font, packs the runs into lines no wider than a given width, and draws those lines as glyph
 * quads. Build must run before Draw. Build fills pooled Span and Line objects, which are kept
 * between calls and reused by resetting the counts, and it sets Width and Height. Draw only reads
 * the lines left by the last Build. A span whose Start is -1 stands for Length spaces, and a span
 * with Eol set marks a forced line break.
 */
using System;
using System.Collections.Generic;

namespace Velleza
{
    public class GlyphLayout
    {
        public float Width, Height;

        private List<Line> _lines = new List<Line>();
        private List<Span> _spans = new List<Span>();
        private int _lineCount;
        private int _spanCount;

        /// <summary>
        /// Hands out the next pooled line. The list grows only when the count passes its size, and
        /// a reused line is emptied here so nothing from an earlier Build stays in it.
        /// </summary>
        private Line AllocLine()
        {
            _lineCount++;
            while (_lineCount > _lines.Count)
            {
                _lines.Add(new Line());
            }

            var line = _lines[_lineCount - 1];
            line.Spans.Count = 0;
            line.Width = 0;
            return line;
        }

        /// <summary>
        /// Same pooling as AllocLine. Width and glyphs are left for Setup, which runs only for
        /// spans that actually get placed on a line.
        /// </summary>
        private void AddSpan(string text, int start, int length, bool eol)
        {
            _spanCount++;
            while (_spanCount > _spans.Count)
            {
                _spans.Add(new Span());
            }

            var span = _spans[_spanCount - 1];
            span.Text = text;
            span.Start = start;
            span.Length = length;
            span.Width = 0;
            span.Eol = eol;
        }

        private class Span
        {
            public string Text;
            public int Start;
            public int Length;
            public float Width;
            public bool Eol;
            public Glyph[] Glyphs = new Glyph[32];
            public int GlyphCount;
            public Font Font;

            public void Setup(Font font, float kerning)
            {
                // Declared outside the try so the catch block can report the character index that
                // was reached.
                var i = Start;

                try
                {
                    GlyphCount = 0;
                    Font = font;
                    if (Start == -1)
                    {
                        float spaceWidth = font.spaceWidth;
                        // Whitespace needs no glyphs: Length spaces plus a kerning gap between
                        // each pair. For example, 3 spaces at spaceWidth 10 and kerning 2 give 30
                        // + 4 = 34.
                        Width = Length * spaceWidth + Mathf.Max(0, Length - 1) * kerning;
                        return;
                    }

                    Width = 0;
                    if (Text != null)
                    {
                        if (Start >= 0 && Start < Text.Length)
                        {
                            // The run is clamped to the end of Text, and characters the font has
                            // no glyph for add nothing to the width.
                            int end = Start + Length;
                            if (end > Text.Length) end = Text.Length;
                            for (i = Start; i < end; i++)
                            {
                                var glyph = font.getGlyph(Text[i]);
                                if (glyph != null)
                                {
                                    if (GlyphCount == Glyphs.Length)
                                    {
                                        // The glyph buffer doubles when it is full, so a long word
                                        // is never cut short here.
                                        Array.Resize(ref Glyphs, Glyphs.Length * 2);
                                    }

                                    Glyphs[GlyphCount++] = glyph;
                                    Width += glyph.advance;
                                }
                            }

                            if (GlyphCount > 0)
                            {
                                // The first glyph's left side bearing is taken off because Draw
                                // shifts the first glyph left by the same amount. For example,
                                // advances 10, 12 and 8, bearing 1 and kerning 2 give 30 - 1 + 2*2
                                // = 33.
                                Width -= Glyphs[0].leftSideBearing;
                                if (GlyphCount > 1)
                                {
                                    Width += (GlyphCount - 1) * kerning;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Start: ", $"{Start}");
                    parameters.Add("Length: ", $"{Length}");
                    parameters.Add("Font Id: ", font.id ?? "");
                    parameters.Add("Index : ", $"{i}");
                    parameters.Add("Exception : ", $"{ex}");

                    Velleza.Plugin.AppCenter.Logger.LogError(new JsonModelParseException("LabelSpanSetup"), parameters);
                }
            }

            /// <summary>
            /// Drops glyphs from the end until the span fits. The last kept glyph is counted by its
            /// drawn extent rather than its advance, so no trailing advance is left in the width;
            /// the first dropped glyph was counted by its advance.
            /// </summary>
            public void AdjustWidth(float kerning, float width)
            {
                int count = GlyphCount;
                while (Width > width && GlyphCount > 0)
                {
                    GlyphCount--;
                    var glyph = Glyphs[GlyphCount];
                    Width -= GlyphCount == count - 1 ? glyph.advance : glyph.texture.drawX + glyph.texture.drawWidth;
                    if (GlyphCount > 0)
                    {
                        Width -= kerning;
                        glyph = Glyphs[GlyphCount - 1];
                        Width = Width - glyph.advance + glyph.texture.drawX + glyph.texture.drawWidth;
                    }
                    else
                    {
                        Width = 0;
                    }
                }
            }

            public void ChangeFont(Font font)
            {
                // Keeps the glyph codes and GlyphCount as they are and looks up each code again in
                // the new font.
                for (int i = 0; i < GlyphCount; i++)
                {
                    Glyphs[i] = font.getGlyph(Glyphs[i].code);
                }

                Font = font;
            }
        }

        private class Line
        {
            public Bag<Span> Spans = new Bag<Span>(64);
            public float Width;

            public void TrimSpaces()
            {
                var end = Spans.Last;
                // Removes at most one whitespace span, and only when it is the last span on the
                // line.
                if (end != null && end.Start == -1)
                {
                    Spans.TrimEnd(1);
                    Width -= end.Width;
                }
            }

            public void AdjustWidth(float kerning, float width, Span ellipsis)
            {
                // Acts only when the last span is text. Width is reserved for the ellipsis, the
                // last span is cut to whatever is left, and then the ellipsis is appended. For
                // example, with a limit of 100, a 130-wide line whose last span is 50 wide, and an
                // ellipsis 12 wide, the span is cut to fit in 88 - 80 = 8.
                if (Width <= width) return;
                var span = Spans.Last;
                if (span != null && span.Start != -1)
                {
                    if (ellipsis != null)
                    {
                        width -= ellipsis.Width;
                    }

                    Width -= span.Width;
                    span.AdjustWidth(kerning, Mathf.Max(0f, width - Width));
                    Width += span.Width;

                    if (ellipsis != null)
                    {
                        Spans.Add(ellipsis);
                        Width += ellipsis.Width;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every GlyphLayout shares this one span. Build measures it again on each call,
        /// and the same object can be appended to several lines.
        /// </summary>
        private static Span _ellipsis = new Span();

        public void Build(string text, Font font, float kerning, float width, float height, float lineHeight,
            bool multiline, string ellipsis, bool trimSpaces)
        {
            // Only the counts are reset. The pooled lines and spans are overwritten as the layout
            // is rebuilt.
            _lineCount = 0;
            _spanCount = 0;

            Width = Height = 0;

            int i = 0;
            // A lineHeight of -1 means the font's own line height is used.
            if (lineHeight == -1)
            {
                lineHeight = font.lineHeight;
            }

            int length = text.Length;
            // Each pass gathers one whitespace run, counting every character at or below ' '
            // (control characters included), and then one run of other characters.
            while (i < length)
            {
                int j = 0;
                while (i < length)
                {
                    var c = text[i];
                    if (c <= ' ')
                    {
                        i++;
                        // In multiline mode a newline first flushes the pending whitespace and
                        // then adds an Eol span. Otherwise it counts as one more space. For
                        // example, "ab \ncd" in multiline mode becomes text "ab", 1 space, Eol,
                        // text "cd".
                        if (c == '\n')
                        {
                            if (multiline)
                            {
                                if (j > 0)
                                {
                                    AddSpan(text, -1, j, false);
                                    j = 0;
                                }

                                AddSpan(text, -1, 0, true);
                            }
                            else
                            {
                                j++;
                            }
                        }
                        else
                        {
                            j++;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                if (j > 0)
                {
                    AddSpan(text, -1, j, false);
                }

                if (i < length)
                {
                    int s = i;
                    while (i < length)
                    {
                        var c = text[i];
                        if (c <= ' ')
                            break;
                        i++;
                    }

                    AddSpan(text, s, i - s, false);
                }
            }

            // The ellipsis is measured once per Build as a single text span covering the whole
            // ellipsis string.
            bool elliptical = ellipsis != null && ellipsis.Length > 0;
            if (elliptical)
            {
                _ellipsis.Text = ellipsis;
                _ellipsis.Start = 0;
                _ellipsis.Length = ellipsis.Length;
                _ellipsis.Setup(font, kerning);
            }

            float spaceWidth = font.spaceWidth;
            i = 0;
            var line = default(Line);
            // Places the spans in the order they were found. A line is allocated lazily, so text
            // with no spans produces no lines.
            while (i < _spanCount)
            {
                var span = _spans[i++];
                if (span.Eol)
                {
                    // A break before any line also ends an empty first line.
                    if (line == null)
                    {
                        AllocLine();
                    }

                    line = AllocLine();
                }
                else
                {
                    if (line == null)
                    {
                        line = AllocLine();
                    }

                    // Whitespace at the start of a wrapped line is skipped, up to a line break,
                    // which is laid out as usual.
                    if (_lineCount > 1 && line.Width == 0 && i < _spanCount)
                    {
                        while (i < _spanCount && span.Start == -1 && !_spans[i].Eol)
                        {
                            span = _spans[i++];
                        }

                        if (span.Start == -1)
                        {
                            continue;
                        }
                    }

                    span.Setup(font, kerning);

                    // A span that would overflow is handled by kind. Whitespace is dropped. Text
                    // moves to a fresh line when the current one has content and multiline is on,
                    // and is then cut by Line.AdjustWidth if it still doesn't fit. For example, at
                    // width 50 a line already 40 wide with a 20-wide word starts a new line.
                    if (line.Width + span.Width > width)
                    {
                        if (span.Start != -1)
                        {
                            if (line.Width > 0 & multiline)
                            {
                                line = AllocLine();
                            }

                            line.Spans.Add(span);
                            line.Width += span.Width;
                            line.AdjustWidth(kerning, width, elliptical ? _ellipsis : null);
                        }

                        // A single-line layout stops at the first overflow, so any later spans are
                        // never placed.
                        if (multiline)
                        {
                            continue;
                        }

                        break;
                    }
                    else
                    {
                        line.Spans.Add(span);
                        line.Width += span.Width;
                    }
                }
            }

            // Trimming happens before the widest line is taken, so any trailing whitespace that is
            // removed doesn't count toward Width.
            for (i = 0; i < _lineCount; i++)
            {
                line = _lines[i];
                if (trimSpaces)
                {
                    line.TrimSpaces();
                }

                Width = Mathf.Max(Width, line.Width);
            }

            // Counts every line, empty ones included.
            Height = _lineCount * lineHeight;
        }

        public void Draw(Canvas canvas, uint color, Font font, float kerning, float lineHeight, int hAlign,
            float width,
            float extraX = 0, float extraY = 0, float blur = 0)
        {
            if (_lineCount == 0) return;

            // The value goes into each quad's User field, which the MSDF shader multiplies the
            // distance by. It is 1 or blur when derivatives are available, and otherwise 24 or
            // 6/blur.
            float inflate = Graphics.EnableStandardDerivatives() ? blur <= 0 ? 1f : blur : blur <= 0 ? 24 : 6f / blur;
            // Quads grow by blur times the font's BlurScaleFactor and are shifted back by half of
            // that, so the growth stays centred on the glyph.
            float padding = blur * font.BlurScaleFactor;

            if (lineHeight == -1)
            {
                lineHeight = font.lineHeight;
            }

            float y = 0;
            for (int i = 0; i < _lineCount; i++)
            {
                var line = _lines[i];
                float x = 0;
                if (hAlign != 0)
                {
                    x = width - line.Width;
                    if (hAlign == 1)
                    {
                        x /= 2;
                    }
                }

                float lx = x;
                for (int j = 0; j < line.Spans.Count; j++)
                {
                    var span = line.Spans[j];
                    if (span.Start == -1)
                    {
                        lx += span.Width;
                    }
                    else
                    {
                        // Spans were measured with the font passed to Build, so their glyphs are
                        // swapped when Draw is given a different font.
                        if (span.Font != font)
                        {
                            span.ChangeFont(font);
                        }

                        float gx = lx;
                        for (int k = 0; k < span.GlyphCount; k++)
                        {
                            var glyph = span.Glyphs[k];
                            if (glyph != null)
                            {
                                if (k == 0)
                                {
                                    // Matches the bearing that Setup subtracted from the span's
                                    // width.
                                    gx -= glyph.leftSideBearing;
                                }

                                var quad = canvas.DrawQuad(glyph.texture, color, extraX + gx - padding / 2, y + extraY - padding / 2,
                                    0, 0f, 0, Graphics.TextureMode.LinearClamp);
                                quad.Size += padding;
                                quad.User = inflate;

                                gx += glyph.advance + kerning;
                            }
                        }

                        // Moves to the next span by the width measured in Setup, not by the glyph
                        // positions reached in the loop above.
                        lx += span.Width;
                    }
                }

                y += lineHeight;
            }
        }
    }
}
