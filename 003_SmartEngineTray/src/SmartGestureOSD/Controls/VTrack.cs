/*
 * Draws a vertical level bar from three rectangles kept as this element's own visual children. A
 * gray part sits above, a blue part below has a height that follows Value as a percentage, and a
 * white handle sits between them. BeginInit creates the rectangles and appends them through
 * UpdateComponent to a three-slot array that VisualChildrenCount and GetVisualChild read. Setting
 * Value invalidates layout so that ArrangeOverride recomputes the split.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace SmartGestureOSD.Controls
{
    public class VTrack : FrameworkElement
    {
        static VTrack()
        {
            // Value defaults to 90, drawn as a lower part filling 90 percent of the track.
            ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(VTrack), new PropertyMetadata(90));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VTrack), new FrameworkPropertyMetadata(typeof(VTrack)));
        }

        private Rectangle rectUp;
        private Rectangle rectHand;
        private Rectangle rectDown;

        private Visual[] _visualChildren;
        private const int HAND_HEIGHT = 12;


        public static readonly DependencyProperty ValueProperty;
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);

                InvalidateMeasure();
                InvalidateArrange();
            }
        }
        /// <summary>
        /// The rectangles exist only after BeginInit has run, as it does during XAML loading;
        /// ArrangeOverride relies on them.
        /// </summary>
        public override void BeginInit()
        {
            base.BeginInit();

            rectUp = new Rectangle();
            rectUp.Fill = Brushes.Gray;
            rectUp.Width = 20;
            rectUp.Height = 100;
            // Append order puts rectUp in slot 0, rectDown in 1 and rectHand in 2, so the handle
            // renders last, on top of both parts.
            UpdateComponent(null, rectUp);

            rectDown = new Rectangle();
            rectDown.Fill = new SolidColorBrush(Color.FromRgb(0, 118, 215));
            rectDown.Width = 20;
            rectDown.Height = 100;
            UpdateComponent(null, rectDown);

            rectHand = new Rectangle();
            rectHand.Fill = Brushes.White;
            rectHand.Width = 20;
            rectHand.Height = HAND_HEIGHT;
            UpdateComponent(null, rectHand);
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }
        protected override int VisualChildrenCount
        {
            get
            {
                if (_visualChildren == null || _visualChildren[0] == null) { return 0; }
                if (_visualChildren[1] == null) { return 1; }
                if (_visualChildren[2] == null) { return 2; }
                return 3;
            }
        }

        /// <summary>
        /// Returns early when old and new are the same object, removes a non-null oldValue from the
        /// visual tree, then stores newValue. With a null oldValue, as in every BeginInit call, the
        /// scan stops at the first empty slot and newValue goes there.
        /// </summary>
        private void UpdateComponent(Visual oldValue, Visual newValue)
        {
            if (oldValue == newValue) { return; }

            if (_visualChildren == null)
            {
                _visualChildren = new Visual[3];
            }

            if (oldValue != null)
            {
                this.RemoveVisualChild(oldValue);
            }

            int j = 0;
            while (j < 3 && _visualChildren[j] != null)
            {
                if (_visualChildren[j] == oldValue)
                {
                    // If this component is already present in the framework list then offset the collection.
                    while (j < (3 - 1) && _visualChildren[j + 1] != null)
                    {
                        _visualChildren[j] = _visualChildren[j + 1];
                        j++;
                    }
                }
                else
                {
                    j++;
                }
            }

            _visualChildren[j] = newValue;
            this.AddVisualChild(newValue);

            InvalidateMeasure();
            InvalidateArrange();
        }
        protected override Visual GetVisualChild(int index)
        {
            if ((_visualChildren == null) || (_visualChildren[index] == null))
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _visualChildren[index];
        }
        /// <summary>
        /// With h3 = height - 12 and v = Value/100, the top part spans 0 to h3(1-v), the handle
        /// takes the next 12 units and the bottom part takes the remaining h3·v, since h1 cancels
        /// out. Example: height 112 and Value 90 give h3 = 100, top 0..10, handle 10..22, bottom
        /// 22..112. Value is expected in 0..100, which WinGesture.ValueShow clamps to.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double v = this.Value / 100.0;
            var h1 = 6.0;
            var h3 = finalSize.Height - HAND_HEIGHT;
            Rect rc = new Rect(0, 0, finalSize.Width, h1 + h3 * (1 - v) - h1);
            rectUp.Arrange(rc);

            rc = new Rect(0, HAND_HEIGHT + h3 * (1 - v), finalSize.Width, h3 * v);
            rectDown.Arrange(rc);

            rc = new Rect(0, h1 + h3 * (1 - v) - (HAND_HEIGHT / 2.0), finalSize.Width, HAND_HEIGHT);
            rectHand.Arrange(rc);

            return base.ArrangeOverride(finalSize);
        }
    }
}
