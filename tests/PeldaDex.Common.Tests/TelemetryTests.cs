/*
 * Tests the telemetry writer and the file-type lookup tables. The telemetry tests share one temp
 * file pattern, so the constructor and Dispose, which xUnit runs around each test, flush pending
 * data, delete every matching file and leave Enabled false. The record test then decodes the
 * flushed file by hand. For each event it reads a length tag, a hash of that tag, a hash of the
 * body, and the protobuf body itself.
 */
using System;
using System.IO;
using System.Linq;
using CloudConnectTelemetry;
using CloudConnectTelemetry.Office;
using PeldaDex.Common.IO;
using ProtoBuf;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class TelemetryTests : IDisposable
    {
        private class Event : ITelemetryEvent
        {
            public TelemetryEvent CreateEvent()
            {
                return new TelemetryEvent();
            }
        }

        public TelemetryTests()
        {
            DeleteTelemetryFile();
        }

        public void Dispose()
        {
            Telemetry.Enabled = false;
            DeleteTelemetryFile();
        }

        private static void DeleteTelemetryFile()
        {
            // Enabling briefly and flushing pushes buffered data to disk before the files are
            // deleted.
            Telemetry.Enabled = true;
            Telemetry.FlushData();
            Telemetry.Enabled = false;
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), "*-Telemetry.dat"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Uses BitConverter, so the value is read in the machine's byte order; a short read fails
        /// the test instead of returning a partial value.
        /// </summary>
        private static uint ReadUInt32(Stream stream)
        {
            byte[] bytes = new byte[4];
            Assert.Equal(4, stream.Read(bytes, 0, 4));
            return BitConverter.ToUInt32(bytes, 0);
        }

        [Fact]
        public void WrittenEventsAreFlushedAsRecords()
        {
            var first = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Telemetry.Enabled = true;
            // Captures Info-level log output, so the flush's log text can be checked for the event
            // dump and the session id.
            using (var log = new CapturingListener(LogLevel.Info))
            {
                Telemetry.Write(first, new Event());
                Telemetry.Write(first.AddSeconds(1), new Event());
                Telemetry.FlushData();

                Assert.Contains("Telemetry: {", log.Text);
                Assert.Contains(Telemetry.SessionId.ToString(), log.Text);
            }

            using (FileStream stream = Telemetry.Instance.GetTelemetryStream())
            {
                // The expected values are milliseconds since the Unix epoch for first and for
                // first plus one second, so they differ by exactly 1000.
                foreach (long time in new[] { 1577934245000, 1577934246000 })
                {
                    uint lengthTag = ReadUInt32(stream);
                    Assert.Equal(Hash.Hash32(lengthTag), ReadUInt32(stream));
                    uint hash = ReadUInt32(stream);
                    // The tag's top 30 bits give the body length and its low two bits must be
                    // zero; for example, a tag of 40 means a 10-byte body.
                    byte[] body = new byte[lengthTag >> 2];
                    Assert.Equal(body.Length, stream.Read(body, 0, body.Length));
                    Assert.Equal(0u, lengthTag & 3);
                    Assert.Equal(Hash.Hash32(body, 0, body.Length), hash);

                    TelemetryEvent e = Serializer.Deserialize<TelemetryEvent>(new MemoryStream(body));
                    Assert.Equal(Telemetry.SessionId.ToString(), e.SessionId.ToString());
                    Assert.Equal(time, e.Time);
                }
                // Ending exactly at the stream's end proves the file holds these two records and
                // nothing more.
                Assert.Equal(stream.Length, stream.Position);
            }
        }

        [Fact]
        public void NothingIsWrittenWhileDisabled()
        {
            // The constructor has left Enabled false, so this write and flush must create no file
            // and no stream.
            Telemetry.Write(new Event());
            Telemetry.FlushData();

            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*-Telemetry.dat"));
            Assert.Null(Telemetry.Instance.GetTelemetryStream());
        }

        [Fact]
        public void FileTypesAreLookedUpByExtensionContentTypeAndApplication()
        {
            Assert.Equal(Common.FileType.WordDocumentOpenXml, FileTypeUtilities.GetFileTypeForExtension("docx"));
            // Extension lookup ignores case and a leading dot; an unknown extension gives null,
            // while an unknown content type throws ArgumentException.
            Assert.Equal(Common.FileType.WordDocumentOpenXml, FileTypeUtilities.GetFileTypeForExtension(".DOCX"));
            Assert.Equal(Common.FileType.ExcelSpreadsheet, FileTypeUtilities.GetFileTypeForExtension("xlt"));
            Assert.Null(FileTypeUtilities.GetFileTypeForExtension("txt"));

            Assert.Equal(Common.FileType.PowerPointPresentation, FileTypeUtilities.GetFileTypeForContentType("application/vnd.ms-powerpoint"));
            Assert.Throws<ArgumentException>(() => FileTypeUtilities.GetFileTypeForContentType("text/plain"));
            Assert.Equal(new[] { "pot", "pps", "ppt" }, FileTypeUtilities.GetExtensions(Common.FileType.PowerPointPresentation).OrderBy(e => e).ToArray());

            // Without the second flag, Excel maps only to the legacy type; with it, the two
            // OpenXml types are added.
            Assert.Equal(new[] { Common.FileType.ExcelSpreadsheet },
                FileTypeUtilities.GetFileTypes(OfficeApplication.Excel, false).ToArray());
            Assert.Equal(
                new[] { Common.FileType.ExcelSpreadsheet, Common.FileType.ExcelSpreadsheetOpenXml, Common.FileType.ExcelSpreadsheetMacroEnabledOpenXml },
                FileTypeUtilities.GetFileTypes(OfficeApplication.Excel, true).OrderBy(t => t).ToArray());

            // Common.FileType is qualified because the telemetry library declares its own
            // FileType, and GetTelemetryType maps between the two.
            Assert.Equal(CloudConnectTelemetry.Office.FileType.PowerPointSlideShowMacroEnabledOpenXml,
                FileTypeUtilities.GetTelemetryType(Common.FileType.PowerPointSlideShowMacroEnabledOpenXml));
        }
    }
}
