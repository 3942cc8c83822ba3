// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms), which NuGet does not serve
// here: only the members DewPoint uses. An index set before the items arrive takes effect when they
// do, and SelectionChanged is raised only when another item comes to be selected.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; internal set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).RaiseSelectionChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1,
            propertyChanged: (bindable, oldValue, newValue) => ((SfComboBox)bindable).RaiseSelectionChanged());

        object selected;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return DataSource?.Cast<object>().ElementAtOrDefault(SelectedIndex); }
        }

        void RaiseSelectionChanged()
        {
            object item = SelectedItem;
            if (Equals(item, selected))
            {
                return;
            }
            selected = item;
            if (item != null)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
            }
        }
    }
}
