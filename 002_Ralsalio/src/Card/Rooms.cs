/*
 * Counts a listing's rooms and parking as optional whole numbers with optional feature flags, and
 * sums the four parking counts.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Rooms
    {
        public int? Bedrooms { get; set; }
        public int? Bathrooms { get; set; }

        public int? GarageSpaces { get; set; }
        public int? Carports { get; set; }
        public int? OpenCarSpaces { get; set; }
        public int? SecuredParkingSpaces { get; set; }

        public int TotalCarSpace
        {
            get
            {
                // Null counts add nothing instead of making the total null. For example, garages
                // 2, carports null, open spaces 1 and secured null gives 3, and all null gives 0.
                var Total = 0;
                if (GarageSpaces != null)
                    Total += GarageSpaces.Value;
                if (Carports != null)
                    Total += Carports.Value;
                if (OpenCarSpaces != null)
                    Total += OpenCarSpaces.Value;
                if (SecuredParkingSpaces != null)
                    Total += SecuredParkingSpaces.Value;
                return Total;
            }
        }

        public bool? RemoteGarageLock { get; set; }
        public bool? Ensuite { get; set; }
        public bool? Study { get; set; }
        public bool? Gym { get; set; }
        public bool? Workshop { get; set; }
        public bool? Rumpus { get; set; }
    }
}
