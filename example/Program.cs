using System;
using System.Globalization;
using GDAL;

// Usage: dotnet run --project example -- input output upperLeftX upperLeftY lowerRightX lowerRightY
GdalTranslate.Translate(args[0], args[1],
    double.Parse(args[2], CultureInfo.InvariantCulture), double.Parse(args[3], CultureInfo.InvariantCulture),
    double.Parse(args[4], CultureInfo.InvariantCulture), double.Parse(args[5], CultureInfo.InvariantCulture));
Console.WriteLine("Wrote GeoTIFF: " + args[1]);
