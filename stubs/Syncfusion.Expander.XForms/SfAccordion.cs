// Stand-in for Syncfusion's SfAccordion and AccordionItem (Syncfusion.Expander.XForms), which NuGet
// does not serve here: only the members DewPoint uses. The accordion stacks its items; an item shows
// its header, and its content only while it is expanded; a tap on the header opens or closes it. A
// collapsed item keeps its content laid out at its full size, clipped away, so the sizes that the
// content's views report stay true.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Accordion
{
    public class SfAccordion : StackLayout
    {
        public int AnimationDuration { get; set; }

        public IList<View> Items
        {
            get { return Children; }
        }
    }

    public class AccordionItem : Layout<View>
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(AccordionItem), false,
            propertyChanged: (bindable, oldValue, newValue) => ((AccordionItem)bindable).InvalidateLayout());

        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();
        View header;
        View content;

        public AccordionItem()
        {
            IsClippedToBounds = true;
            headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
        }

        public View Header
        {
            get { return header; }
            set
            {
                if (header != null)
                {
                    header.GestureRecognizers.Remove(headerTap);
                    Children.Remove(header);
                }
                header = value;
                header.GestureRecognizers.Add(headerTap);
                Children.Insert(0, value);
            }
        }

        public View Content
        {
            get { return content; }
            set
            {
                if (content != null) Children.Remove(content);
                content = value;
                Children.Add(value);
            }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size size = header?.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request ?? Size.Zero;
            if (IsExpanded && content != null)
            {
                Size contentSize = content.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                size = new Size(Math.Max(size.Width, contentSize.Width), size.Height + contentSize.Height);
            }
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double headerHeight = header?.Measure(width, height, MeasureFlags.IncludeMargins).Request.Height ?? 0;
            if (header != null)
            {
                LayoutChildIntoBoundingRegion(header, new Rectangle(x, y, width, headerHeight));
            }
            if (content != null)
            {
                double contentHeight = IsExpanded ? height - headerHeight : content.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                LayoutChildIntoBoundingRegion(content, new Rectangle(x, y + headerHeight, width, Math.Max(0, contentHeight)));
            }
        }
    }
}
