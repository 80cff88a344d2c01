/*
 * Tests small text and drawing helpers: the protobuf text formatter, StringUtilities.Join, the
 * DictionaryList multimap with its read-only switch, and RenderUtilities scaling and measuring at
 * 96 DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ProtoBuf;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class TextTests
    {
        [ProtoContract]
        public class Inner
        {
            [ProtoMember(1)]
            public int Value { get; set; }
        }

        [ProtoContract]
        public class Outer
        {
            [ProtoMember(1)]
            public string Name { get; set; }

            [ProtoMember(2)]
            public List<int> Numbers { get; set; }

            [ProtoMember(3)]
            public Inner Child { get; set; }

            /// <summary>
            /// Left null in the test, so its absence from the expected output shows that unset
            /// members are skipped.
            /// </summary>
            [ProtoMember(4)]
            public string Unset { get; set; }

            /// <summary>
            /// Has no ProtoMember attribute, so the formatter must not print it.
            /// </summary>
            public string NotAMember { get { return "hidden"; } }
        }

        [Fact]
        public void ProtoBufTextFormatterPrintsMembersListsAndNestedContracts()
        {
            string text = ProtoBufTextFormatter.ToString(new Outer { Name = "n", Numbers = new List<int> { 1, 2 }, Child = new Inner { Value = 3 } });

            // Each member takes one indented line and each list item repeats the member name. A
            // nested contract opens a brace block four spaces deeper, and the text ends with a
            // newline.
            string expected = string.Join(Environment.NewLine, "{", "    Name: n", "    Numbers: 1", "    Numbers: 2",
                "    Child: {", "        Value: 3", "    }", "}", "");
            Assert.Equal(expected, text);
        }

        [Fact]
        public void JoinPutsTheGlueBetweenItems()
        {
            Assert.Equal("1, 2, 3", StringUtilities.Join(", ", new[] { 1, 2, 3 }));
            // An empty sequence joins to an empty string, with no glue at all.
            Assert.Equal("", StringUtilities.Join(", ", new int[0]));
        }

        [Fact]
        public void DictionaryListKeepsOneListPerKey()
        {
            var lists = new DictionaryList<string, int>();
            lists.Add("a", 1);
            lists.Add("a", 2);
            lists.Add("b", 3);

            Assert.Equal(new[] { 1, 2 }, lists["a"]);
            // Count is the number of keys, two, not the three values.
            Assert.Equal(2, lists.Count);
            // Reading a missing key gives an empty list without adding the key, as ContainsKey
            // then shows.
            Assert.Empty(lists.GetValueOrEmpty("missing"));
            Assert.False(lists.ContainsKey("missing"));

            lists.ReadOnly = true;
            Assert.Throws<InvalidOperationException>(() => lists.Add("c", 4));
            Assert.Throws<InvalidOperationException>(() => lists.Remove("a"));
            // Keys keep their insertion order, and reads still work while ReadOnly is set.
            Assert.Equal(new[] { "a", "b" }, lists.Keys);
        }

        [Fact]
        public void MeasuringAndScalingAt96Dpi()
        {
            using (var bitmap = new Bitmap(10, 10))
            {
                // At 96 DPI every scaling call leaves the value unchanged, so 150 pixels stays
                // 150.
                bitmap.SetResolution(96, 96);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, 10))
                {
                    Assert.Equal(150, RenderUtilities.ScalePixelsToDesignedDpi(150, graphics));
                    Assert.Equal(150, RenderUtilities.ScalePixelsFromDesignedDpiX(150, graphics));
                    Assert.Equal(150, RenderUtilities.ScalePixelsFromDesignedDpiY(150, graphics));
                    // Only orderings are asserted, since exact pixel sizes depend on the font that
                    // GenericSansSerif resolves to.
                    Assert.True(RenderUtilities.MeasureWidth(graphics, "a much longer text", font) > RenderUtilities.MeasureWidth(graphics, "short", font));
                    Assert.True(RenderUtilities.MeasureHeight(graphics, "a much longer text", font, 20) > RenderUtilities.MeasureHeight(graphics, "a", font, 20));
                }
            }
        }
    }
}
