using System;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace DewPoint
{
    public class EntryX : Entry
    {
        public bool HasEntry
        {
            //if entry is blank return false
            get
            {
                if (this.Text != null && this.Text != "") { return true; }
                return false;
            }
        }

        public bool IsNumber
        {
            //if entry is not blank test if can convert to double
            get
            {
                if (HasEntry == false) { return false; }
                try
                {
                    Convert.ToDouble(Text);
                    return true;
                }
                catch { return false; }

            }
        }

        /// <summary>
        /// Returns the entry in Fahrenheit. It converts only when Celsius is checked and Fahrenheit
        /// is not, so if both or neither are checked the value passes through unchanged.
        /// </summary>
        public double ToDoubleF(object rbC, object rbF)
        {
            // converts entry to double typically for temp or pressure

            SfRadioButton buttonC = (SfRadioButton)rbC;
            SfRadioButton buttonF = (SfRadioButton)rbF;

            // -5000 is the failure sentinel here. A real reading cannot reach it, so callers can
            // tell bad input apart from a valid temperature.
            if (HasEntry == false) { return -5000; } // forces a check for proper temp, so we can alert user

            try
            {
                double x = Convert.ToDouble(Text);
                if (buttonC.IsChecked == true && buttonF.IsChecked == false) { x = Utils.CtoF(x); } //converts to F for calcs

                return x;
            }
            catch { return -5000; } //will force a check for proper temperature entry
        }

        public double ToDoubleC(object rb)
        {
            // converts for side 2 of factored delta calculation 

            SfRadioButton buttonc = (SfRadioButton)rb;


            if (HasEntry == false) { return -5000; } // forces a check for proper temp, so we can alert user

            try
            {
                double x = Convert.ToDouble(Text);
                if (buttonc.IsChecked == true) { x = Utils.CtoF(x); } //converts to F for calcs

                return x;
            }
            catch { return -5000; } //will force a check for proper temperature entry
        }

        public double ToDoubleMPH(object rb)
        {

            SfRadioButton buttonmph = (SfRadioButton)rb;


            // The wind sentinel is -1 rather than -5000, because a negative speed is never valid.
            if (HasEntry == false) { return -1; } // forces a check for proper windspeed, so we can alert user

            try
            {
                double x = Convert.ToDouble(Text);
                if (buttonmph.IsChecked == true) { x = Utils.WindtoMPH(x); } //converts to mph for calcs

                return x;
            }
            catch { return -1; } //will force a check for proper wind speed entry
        }

    }


} //end namespace DewPoint
