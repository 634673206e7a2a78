/*
 * Runs GdalTranslate.Translate against real files in a temporary directory, then checks either the
 * thrown exception or the output that the gdalinfo command reports as JSON. xUnit builds a new
 * instance for each test, so each test gets its own directory, and Dispose removes it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace GDAL.Tests
{
    public class GdalTranslateTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("gdaltranslate").FullName;

        public void Dispose()
        {
            // Deletes recursively, so outputs and the named pipe go with the directory.
            Directory.Delete(dir, true);
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void TranslateWritesWgs84GeoTiffWithTheGivenCornersUnderADecimalCommaCulture()
        {
            // Holds four "x y z" points forming a 2 by 2 grid that GDAL can read as XYZ.
            string input = WriteFile("grid.xyz", "0 0 1\n1 0 2\n0 1 3\n1 1 4\n");
            // The space in the name checks that the output path reaches gdal_translate as a single
            // argument.
            string output = Path.Combine(dir, "out put.tif");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so this catches coordinates formatted with the current
            // culture; the finally block restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GdalTranslate.Translate(input, output, 1.5, 2.5, 3.25, 0.75);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            var gdalinfo = Process.Start(new ProcessStartInfo("gdalinfo", new[] { "-json", output })
            {
                RedirectStandardOutput = true
            });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // gdalinfo while the test waits.
            JsonElement info = JsonDocument.Parse(gdalinfo.StandardOutput.ReadToEnd()).RootElement;
            gdalinfo.WaitForExit();
            Assert.Equal("GTiff", info.GetProperty("driverShortName").GetString());
            Assert.Contains("\"WGS 84\"", info.GetProperty("coordinateSystem").GetProperty("wkt").GetString());
            JsonElement corners = info.GetProperty("cornerCoordinates");
            Assert.Equal(new[] { 1.5, 2.5 }, corners.GetProperty("upperLeft").EnumerateArray().Select(c => c.GetDouble()));
            // The lower-right Y (0.75) is below the upper-left Y (2.5), as in a north-up image.
            Assert.Equal(new[] { 3.25, 0.75 }, corners.GetProperty("lowerRight").EnumerateArray().Select(c => c.GetDouble()));
        }

        [Fact]
        public void TranslateChecksItsArguments()
        {
            string input = WriteFile("grid.xyz", "0 0 1\n");
            string output = Path.Combine(dir, "out.tif");
            // Null gives ArgumentNullException, while the empty string below gives a plain
            // ArgumentException.
            Assert.Equal("inputImageFile", Assert.Throws<ArgumentNullException>(() => GdalTranslate.Translate(null, output, 0, 1, 1, 0)).ParamName);
            Assert.Equal("outputGeoTiffFile", Assert.Throws<ArgumentNullException>(() => GdalTranslate.Translate(input, null, 0, 1, 1, 0)).ParamName);
            Assert.Contains("inputImageFile", Assert.Throws<ArgumentException>(() => GdalTranslate.Translate("", output, 0, 1, 1, 0)).Message);
            Assert.Contains("outputGeoTiffFile", Assert.Throws<ArgumentException>(() => GdalTranslate.Translate(input, "", 0, 1, 1, 0)).Message);
            Assert.Throws<FileNotFoundException>(() => GdalTranslate.Translate(Path.Combine(dir, "missing.xyz"), output, 0, 1, 1, 0));
            // Here upperLeftX equals lowerRightX (both 1); the next call does the same for the Y
            // values.
            Assert.Contains("upperLeftX", Assert.Throws<ArgumentException>(() => GdalTranslate.Translate(input, output, 1, 1, 1, 0)).Message);
            Assert.Contains("upperLeftY", Assert.Throws<ArgumentException>(() => GdalTranslate.Translate(input, output, 0, 1, 1, 1)).Message);
        }

        [Fact]
        public void TranslateThrowsGdalExceptionWithTheErrorCodeWhenGdalTranslateFails()
        {
            string input = WriteFile("notanimage.txt", "not an image");
            var e = Assert.Throws<GdalException>(() => GdalTranslate.Translate(input, Path.Combine(dir, "out.tif"), 0, 1, 1, 0));
            Assert.Contains("Error code: 1", e.Message);
        }

        [Fact]
        public void TranslateStopsGdalTranslateWhenItTakesTooLong()
        {
            // gdal_translate waits on a named pipe that nothing writes to, as on a slow source.
            string input = Path.Combine(dir, "input.xyz");
            // Opening a FIFO blocks until a writer appears, so gdal_translate stalls until
            // Translate stops it.
            Process.Start("mkfifo", input).WaitForExit();
            Assert.Throws<GdalException>(() => GdalTranslate.Translate(input, Path.Combine(dir, "out.tif"), 0, 1, 1, 0));
            Assert.Empty(Process.GetProcessesByName("gdal_translate.exe"));
        }
    }
}
