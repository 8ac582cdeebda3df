/*
 * Holds a latitude and longitude as text, built either from two strings or from one
 * comma-separated string. IsEmpty is true only when both parts are missing, and IsIncomplete when
 * either one is.
 */
using System;

namespace Ralsalio.Card.Items
{
    public class GeoCode
    {
        #region Properties
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        
        public bool IsEmpty { get { return (string.IsNullOrEmpty(Latitude) && string.IsNullOrEmpty(Longitude)); } }
        public bool IsIncomplete { get { return (string.IsNullOrEmpty(Latitude) || string.IsNullOrEmpty(Longitude)); } }

        #endregion

        #region Constructor
        public GeoCode() { Initialise(); }
        public GeoCode(string Latitude, string Longitude) : this()
        {
            this.Latitude = Latitude;
            this.Longitude = Longitude;
        }

        /// <summary>
        /// Example: "51.5, -0.12" gives Latitude "51.5" and Longitude "-0.12". Parts after a second
        /// comma are ignored, a string without a comma sets only Latitude, and null or "" leaves
        /// both null.
        /// </summary>
        public GeoCode(string Coordinates) : this()
        {
            if (!string.IsNullOrEmpty(Coordinates))
            {
                string[] Split = Coordinates.Split(new char[] { ',' });

                if (Split.Length > 0)
                {
                    Latitude = Split[0].Trim();
                }

                if (Split.Length > 1)
                {
                    Longitude = Split[1].Trim();
                }
            }
        }
        #endregion

        #region Initialise
        private void Initialise()
        {
            Latitude = null;
            Longitude = null;
        }

        #endregion
    }
}
