// Stand-in for Syncfusion's SfRadioButton and SfRadioGroup (Syncfusion.Buttons.XForms), which NuGet
// does not serve here: only the members DewPoint uses. A tap checks a radio button, and checking one
// in a group unchecks the others.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public SfRadioButton CurrentItem { get; internal set; }
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false,
            propertyChanged: (bindable, oldValue, newValue) => ((SfRadioButton)bindable).OnIsCheckedChanged((bool?)newValue));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), string.Empty);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfRadioButton), 14.0);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        public SfRadioButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => IsChecked = true;
            GestureRecognizers.Add(tap);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        void OnIsCheckedChanged(bool? isChecked)
        {
            if (isChecked == true && Parent is SfRadioGroup group)
            {
                group.OnButtonChecked(this);
            }
            StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = isChecked });
        }
    }

    public class SfRadioGroup : StackLayout
    {
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        internal void OnButtonChecked(SfRadioButton current)
        {
            foreach (SfRadioButton other in Children.OfType<SfRadioButton>().Where(b => b != current && b.IsChecked == true))
            {
                other.IsChecked = false;
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs { CurrentItem = current });
        }
    }
}
