// Part of the stand-in for the company's shared LANTEVIA.Libraries, written from what the service layer calls.
using LANTEVIA.Libraries.Results;

namespace LANTEVIA.Libraries.Helpers
{
    public interface IGeocodeHelper
    {
        IResult<GeoLocationDto> GetLocation(string address);
        /// <summary>
        /// Travel time in whole minutes from the first point to the second.
        /// </summary>
        IResult<int> GetETA(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude);
    }

    public class GeoLocationDto
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
