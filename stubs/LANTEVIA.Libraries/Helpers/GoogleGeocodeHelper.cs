// Stand-in for the Google geocoding helper: Google can't be reached here. An address is placed at
// the centroid of its postcode, taken from the small table postcodes.csv shipped with this library,
// and the ETA is the great-circle distance driven at a fixed average road speed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using LANTEVIA.Libraries.Results;

namespace LANTEVIA.Libraries.Helpers
{
    public class GoogleGeocodeHelper : IGeocodeHelper
    {
        const double _averageSpeedKmh = 50;
        const double _earthRadiusKm = 6371;
        static readonly Dictionary<string, GeoLocationDto> _postcodes = loadPostcodes();

        public GoogleGeocodeHelper(string apiKey)
        {
        }

        public IResult<GeoLocationDto> GetLocation(string address)
        {
            var result = new Result<GeoLocationDto>();
            var postcodes = Regex.Matches(address ?? "", @"\b\d{4}\b");
            GeoLocationDto location;
            if (postcodes.Count > 0 && _postcodes.TryGetValue(postcodes[postcodes.Count - 1].Value, out location))
                result.SetReturnValue(location);
            else
                result.AddErrorMessage("No known postcode in address: " + address);
            return result;
        }

        public IResult<int> GetETA(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
        {
            double dLat = toRadians(toLatitude - fromLatitude);
            double dLon = toRadians(toLongitude - fromLongitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(toRadians(fromLatitude)) * Math.Cos(toRadians(toLatitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            double km = 2 * _earthRadiusKm * Math.Asin(Math.Sqrt(a));
            return new Result<int>().SetReturnValue((int)Math.Ceiling(km / _averageSpeedKmh * 60));
        }

        static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        static Dictionary<string, GeoLocationDto> loadPostcodes()
        {
            var table = new Dictionary<string, GeoLocationDto>();
            using (var reader = new StreamReader(typeof(GoogleGeocodeHelper).Assembly.GetManifestResourceStream("postcodes.csv")))
            {
                reader.ReadLine();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var cells = line.Split(',');
                    table[cells[0]] = new GeoLocationDto
                    {
                        Latitude = double.Parse(cells[1], CultureInfo.InvariantCulture),
                        Longitude = double.Parse(cells[2], CultureInfo.InvariantCulture)
                    };
                }
            }
            return table;
        }
    }
}
