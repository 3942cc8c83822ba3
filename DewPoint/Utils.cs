/*
 * Static unit conversions between Fahrenheit and Celsius and between wind speed units, plus string
 * wrappers that return an empty string for empty or unparseable input.
 */
using System;
using Xamarin.Essentials;

namespace DewPoint
{
    public class Utils
    {
        public static double FtoC(double F)
        {
            // Example: 212 F gives (212 - 32) * 5 / 9 = 100 C.
            return (F - 32) * 5.0 / 9.0;
        }

        public static double CtoF(double C)
        {
            return C * 9.0 / 5.0 + 32;
        }

        /// <summary>
        /// When Settings.WindUnits is "KPH", the speed is divided by 1.609344. Otherwise it is
        /// treated as metres per second and multiplied by 2.23693629, so 10 gives about 22.37.
        /// WindtoC reverses whichever conversion applies.
        /// </summary>
        public static double WindtoMPH(double windC)
        {
            if (Settings.WindUnits == "KPH")
            { return windC / 1.609344; }
            return windC * 2.23693629;
        }
        public static double WindtoC(double windF)
        { 
            if (Settings.WindUnits == "KPH")
            { return windF * 1.609344; }
            return windF / 2.23693629;
        }

        public static string sFtoC(string F)
        {
            try
            {
                if (F == "" || F == null)
                {
                    return "";
                }
                // The result is rounded to a whole number, so "50" gives "10". A parse failure is
                // caught and returns "".
                return FtoC(Convert.ToDouble(F)).ToString("0");
            }
            catch
            {
                return "";
            }

        }

        public static string sCtoF(string C)
        {
            try
            {
                if (C == "" || C == null)
                {
                    return "";
                }
                return CtoF(Convert.ToDouble(C)).ToString("0");
            }
            catch
            {
                return "";
            }

        }

        public static bool IsNumber(object value)
        {
            try
            {
                Convert.ToDouble(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
