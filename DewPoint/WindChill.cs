using System;
using System.Collections.Generic;

namespace DewPoint
{
    /// <summary>
    /// Maps a wind chill and wind speed to a zone letter from the chart table below.
    /// </summary>
    public class WindChill
    {
        /***********************************
         *
         * This class determines the Chart Zone for a particular Wind Chill
         *
         * based on   World Meteorological Organization
         *            Table 4.8
         *            https://library.wmo.int/doc_num.php?explnum_id=10642
         *
         *************************************
         * Item1 = Zone
         * Item2 = Wind Chill Temperature
         * Item3 = Wind Speed
         **************************************/
        public static string WindChillChartZone(double windChill, double windSpeed)
        {
            // Bands run in ascending speed, and within each band from the coldest threshold up to
            // "A" at 100. Both orders matter, because the first matching row wins. Example: speed
            // 12, chill -50 skips bands 5 and 10, fails D (-76) and matches C (-43).
            List<Tuple<string, int, int>> chartZones = new List<Tuple<string, int, int>>() {
                // Wind speed up to 5km/h
                Tuple.Create("C",-55, 5), Tuple.Create("B",-19,  5), Tuple.Create("A",100,  5),

                // Wind speed up to 10km/h
                Tuple.Create("C", -45,10), Tuple.Create("B",-19,10), Tuple.Create("A",100,10),

                // Wind speed up to 15km/h
                Tuple.Create("D",-76,15), Tuple.Create("C",-43,15), Tuple.Create("B",-16,15), Tuple.Create("A",100,15),
                // Wind speed up to 20km/h
                Tuple.Create("D",-65,20), Tuple.Create("C",-38,20), Tuple.Create("B",-18,20), Tuple.Create("A",100,20),

                // Wind speed up to 25km/h
                Tuple.Create("D",-63,25), Tuple.Create("C",-34,25), Tuple.Create("B",-21,25), Tuple.Create("A",100,25),

                // Wind speed up to 30km/h
                Tuple.Create("D",-57,30), Tuple.Create("C",-36,30), Tuple.Create("B",-15,30), Tuple.Create("A",100,30),

                // Wind speed up to 35km/h
                Tuple.Create("D",-53,35), Tuple.Create("C",-30,35), Tuple.Create("B",-17,35), Tuple.Create("A",100,35),

                // Wind speed up to 40km/h
                Tuple.Create("D",-52,40), Tuple.Create("C",-33,40), Tuple.Create("B",-18,40), Tuple.Create("A",100,40),

                // Wind speed up to 45km/h
                Tuple.Create("D",-47,45), Tuple.Create("C",-33,45), Tuple.Create("B",-19,45), Tuple.Create("A",100,45),
                // Wind speed up to 50km/h
                Tuple.Create("D",-48,50), Tuple.Create("C",-35,50), Tuple.Create("B",-21,50), Tuple.Create("A",100,50),

                // Wind speed up to 55km/h
                Tuple.Create("D",-49,55), Tuple.Create("C",-29,55), Tuple.Create("B",-15,55), Tuple.Create("A",100,55),

                // Wind speed up to 60km/h
                Tuple.Create("D",-45,60), Tuple.Create("C",-29,60), Tuple.Create("B",-16,60), Tuple.Create("A",100,55),
            };

            // A row matches when speed is at or below its band and chill is at or below its
            // threshold.
            foreach (Tuple<string, int, int> currentItem in chartZones)
            {
                if (windSpeed <= currentItem.Item3 && windChill <= currentItem.Item2)
                {
                    return currentItem.Item1;
                }
            }
            // Reached only for speeds above every band, here anything over 60.
            return "A";
        }
    }
}
