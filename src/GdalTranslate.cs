using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace GDAL
{
    public class GdalException : Exception
    {
        public GdalException(string s) : base(s)
        {
        }
    }

    /// <summary>
    /// A wrapper for the GDAL Translate commant that converts a provided
    /// image with specified upper left and lower right coordinates
    /// into a GeoTiff file.
    /// </summary>
    public static class GdalTranslate
    {
        private static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        private static string GdalTranslatePath
        {
            get { return Path.Combine(AssemblyDirectory, "GDAL", "gdal_translate.exe"); }
        }

        private const int TimeOutMilliseconds = 30000;

        /// <summary>
        /// Converts an input image to a GeoTiff given the coordinates of its upper left
        /// and lower right corners.
        /// </summary>
        /// <param name="inputImageFile">The input file may be of the following formats:
        /// ADRG, BT, DIMAP, DOQ1, DOQ2, GFF, GTiff, HF2, HFA, MrSID, NITF, PNG, SAR_CEOS, TIL, USGSDEM, XPM, XYZ
        /// See here for more information: http://www.gdal.org/formats_list.html
        /// </param>
        /// <param name="outputGeoTiffFile">Path to the GeoTiff image to be produced.</param>
        public static void Translate(string inputImageFile, string outputGeoTiffFile,
            double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            // The binary is expected in a GDAL subfolder next to the executing assembly, and this
            // check comes before argument validation.
            if (!File.Exists(GdalTranslatePath))
            {
                throw new FileNotFoundException("Cannot find GDAL Translate binary, please reinstall SPOT.ON. " +
                                                "Expected GDAL Translate path: " + GdalTranslatePath);
            }

            TranslateArgumentsCheck(inputImageFile, outputGeoTiffFile, upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            // Coordinates are formatted with the invariant culture so the decimal separator is
            // always a dot; under a culture like de-DE, 12.5 would become "12,5" and
            // gdal_translate would misread the arguments.
            string args = "-a_srs WGS84 -a_ullr " +
                          upperLeftX.ToString(CultureInfo.InvariantCulture) + " " +
                          upperLeftY.ToString(CultureInfo.InvariantCulture) + " " +
                          lowerRightX.ToString(CultureInfo.InvariantCulture) + " " +
                          lowerRightY.ToString(CultureInfo.InvariantCulture) + " " +
                          QuoteFileName(inputImageFile) + " " +
                          QuoteFileName(outputGeoTiffFile);

            // Standard output is redirected and read in the background, so a tool that writes more
            // than the pipe buffer holds does not block.
            var startInfo = new ProcessStartInfo()
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = GdalTranslatePath,
                Arguments = args
            };
            using var p = new Process() { StartInfo = startInfo };
            p.Start();
            p.BeginOutputReadLine();
            // On timeout the process is killed before the exception is thrown; the wait is
            // bounded to thirty seconds.
            if (!p.WaitForExit(TimeOutMilliseconds))
            {
                p.Kill();
                p.WaitForExit();
                throw new GdalException("The call to gdal_translate took too long time.");
            }

            // ExitCode is read only after WaitForExit returned true, since reading it while the
            // process still runs throws.
            if (p.ExitCode != 0)
            {
                throw new GdalException("Gdal failed to translate the provided image into a GeoTiff.\n"
                                        + "Error code: " + p.ExitCode);
            }
        }

        /// <summary>
        /// Add quotations around a filename in case it contains spaces.
        /// </summary>
        private static string QuoteFileName(string fileName)
        {
            // Only the surrounding quotes are added; a name containing a quote character is passed
            // through unchanged.
            return "\"" + fileName + "\"";
        }

        private static void TranslateArgumentsCheck(string inputImageFile, string outputGeoTiffFile,
            double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            if (inputImageFile == null)
            {
                throw new ArgumentNullException("inputImageFile");
            }
            if (outputGeoTiffFile == null)
            {
                throw new ArgumentNullException("outputGeoTiffFile");
            }
            if (inputImageFile == String.Empty)
            {
                throw new ArgumentException("inputImageFile should not be emtpy string.");
            }
            if (outputGeoTiffFile == String.Empty)
            {
                throw new ArgumentException("outputGeoTiffFile should not be emtpy string.");
            }
            // This check runs before the coordinate checks, so a missing file is reported even
            // when the corners are also invalid.
            if (!File.Exists(inputImageFile))
            {
                throw new FileNotFoundException("inputImageFile: " + inputImageFile + " not found");
            }
            // Equal corners would give a zero-width or zero-height extent. Reversed corners are
            // not rejected and pass straight to gdal_translate.
            if (upperLeftX == lowerRightX)
            {
                throw new ArgumentException(String.Format("upperLeftX({0}) == lowerRightX({1})", upperLeftX, lowerRightX));
            }
            if (upperLeftY == lowerRightY)
            {
                throw new ArgumentException(String.Format("upperLeftY({0}) == lowerRightY({1})", upperLeftY, lowerRightY));
            }
        }
    }
}
