/*
 * Checks the exact text Layout.Write produces for a small OCR tree: a text block with one
 * paragraph, line, word and character, plus a table with one cell. The values expose the format:
 * quotes and backslashes in text, and rectangles whose height differs from their width, showing
 * height written before width. A trailing finished marker closes the file. Writing to a path below
 * a file must fail with a message.
 */
using System.Collections.Generic;
using System.IO;
using OCRData;
using Xunit;

namespace DbCapture.Tests
{
    public class OCRDataTests
    {
        [Fact]
        public void LayoutWriteFollowsTheOcrFileFormat()
        {
            var ch = new CharData { Left = 1, Top = 2, Width = 3, Height = 4, Value = "\"", Confidence = 90, FontSize = 10, FontType = "Arial" };
            var word = new Word { Left = 5, Top = 6, Width = 7, Height = 8, Value = "a\"b" };
            word.Chars.Add(ch);
            var line = new Line { Value = @"c:\x" };
            line.Words.Add(word);
            var para = new Paragraph { Value = "p" };
            para.Lines.Add(line);
            var block = new TextBlock { Left = 9, Top = 10, Width = 11, Height = 12, Value = "t" };
            block.Paragraphs.Add(para);
            var cell = new Cell { BorderLeft = 1, BorderTop = 2, BorderRight = 3, BorderBottom = 4, Left = 5, Top = 6, Width = 7, Height = 8 };
            var table = new TableBlock();
            table.Cells.Add(cell);
            var layout = new Layout { Value = "page", Width = 2480, Height = 3508 };
            layout.TextBlocks.Add(block);
            layout.TableBlocks.Add(table);
            string file = Path.GetTempFileName(), err = "";

            Assert.True(layout.Write(file, ref err));

            // Each level writes a count and then its rectangle as left, top, height, width;
            // paragraphs and lines write zeros. A backslash is doubled, a quote inside a word
            // becomes \Q, and a character's value is written unquoted.
            string[] expected =
            {
                "ver0.946", "\"page\"", "2480", "3508",
                "1", "9", "10", "12", "11", "\"t\"",
                "1", "0", "0", "0", "0", "\"p\"",
                "1", "0", "0", "0", "0", "\"c:\\\\x\"",
                "1", "5", "6", "8", "7", "\"a\\Qb\"",
                "1", "1", "2", "4", "3", "\"", "90", "10", "Arial",
                "1", "1", "1", "2", "3", "4", "5", "6", "8", "7", "0",
                "#######%%%%%%%%%%%% FINISHED %%%%%%%%%#########", "0",
            };
            Assert.Equal(expected, File.ReadAllLines(file));
            // A path below a file name cannot be created, so Write returns false with err set.
            Assert.False(layout.Write(Path.Combine(file, "no", "such"), ref err));
            Assert.NotEqual("", err);
        }
    }
}
