/*
 * Vertical track drawn as three stacked rectangles: a gray upper part, a white handle and a blue
 * lower part whose share of the height follows Value as a percentage. BeginInit creates the
 * rectangles and registers them as visual children through UpdateComponent, which keeps them in a
 * three-slot array that VisualChildrenCount and GetVisualChild read. ArrangeOverride then places
 * them; if BeginInit never ran, nothing is created and the element stays empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;

namespace CppCLRWrap
{
    public class VTrack : System.Windows.FrameworkElement
    {
        public Rectangle rectUp;
        public Rectangle rectHand;
        public Rectangle rectDown;

        public Visual[] _visualChildren;
        public double SCALE_SHARP_X;

        public double SCALE_SHARP_Y;


        public double HillRate;

        public Size _innerSize;

        public int  HAND_HEIGHT;

        /// <summary>
        /// Default 90. AffectsArrange re-runs ArrangeOverride even when Value is set through
        /// bindings or styles, which skip the CLR setter.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(VTrack),new FrameworkPropertyMetadata(90, FrameworkPropertyMetadataOptions.AffectsArrange));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                this.InvalidateMeasure();
                this.InvalidateArrange();
            }
        }


        /// <summary>
        /// The rectangles are created only here, so they appear only when initialization goes
        /// through BeginInit, as XAML loading does. The handle is added last and is therefore drawn
        /// above the other two.
        /// </summary>
        public override void BeginInit()
        {
            base.BeginInit();
            rectUp = new Rectangle();
            rectUp.Fill = Brushes.Gray;
            rectUp.Width = 20;
            rectUp.Height = 100;
            this.UpdateComponent(null,rectUp);
            rectDown = new Rectangle();
            rectDown.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0,118,215));
            rectDown.Width = 20;
            rectDown.Height = 100;
            this.UpdateComponent(null, rectDown);

            rectHand = new Rectangle();
            rectHand.Fill = Brushes.White;
            rectHand.Width = 20;
            // HAND_HEIGHT is already 12 here because the constructor runs before BeginInit.
            rectHand.Height = HAND_HEIGHT;
            this.UpdateComponent(null, rectHand);
        }

        /// <summary>
        /// Keeps _visualChildren packed from slot 0. With oldValue null, the loop stops at the
        /// first empty slot and newValue goes there, so the three calls in BeginInit fill slots 0,
        /// 1 and 2. When oldValue is found, later entries shift down one slot and newValue takes
        /// the freed end slot.
        /// </summary>
        private void UpdateComponent(Visual oldValue,Visual newValue )
        {
            if (oldValue != newValue)
            {
                // 创建原始子元素的描述存储空间.
                if (_visualChildren == null)
                {
                    _visualChildren = new Visual[3];
                }

                // 移除旧的构件.

                if (oldValue != null)
                {
                    base.RemoveVisualChild(oldValue);
                }

                int i;
                for (i = 0; i < 3; i++)
                {
                    Visual child = _visualChildren[i];
                    if (child == null)
                        break;
                    if (child == oldValue)
                    {
                        if (i < 2)
                        {

                            do
                            {

                                Visual item = _visualChildren[i + 1];
                                if (item == null)
                                {

                                    break;

                                }

                                _visualChildren[i] = item;
                                i++;

                            }

                            while (i < 2);

                        }

                        break;

                    }

                }

                _visualChildren[i] = newValue;

                // 添加新的复合元素.
                if (newValue != null)
                {
                    base.AddVisualChild(newValue);
                }

                // 重新绘制
                base.InvalidateMeasure();

                // 重新定位
                base.InvalidateArrange();
            }
        }
        /// <summary>
        /// Counts the filled leading slots, relying on UpdateComponent keeping them packed.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if (_visualChildren == null || _visualChildren[0] == null)
                {
                    return 0;
                }
                if (_visualChildren[1] == null)
                {
                    return 1;
                }
                return (_visualChildren[2] == null) ? 2 : 3;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (_visualChildren != null)
            {
                Visual item = _visualChildren[index];
                if (item != null)
                    return item;
            }
            // 参数无效.
            throw new ArgumentOutOfRangeException("index");
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (null != rectUp)
            {
                // Take height 112, Value 90 and HAND_HEIGHT 12: heightTop is 100 and slideHeight
                // is 10. So rectUp covers 0–10, the handle 10–22 and rectDown 22–112, a height of
                // 90. Value 100 puts the handle at the top and Value 0 at the bottom.
                double INCREASE_RATE = Value / 100.0;
                double HAND_HEIGHT2 = HAND_HEIGHT/2;
                // If Value is outside 0–100, or the height is under HAND_HEIGHT, one arranged
                // height becomes negative, and Rect rejects it with an exception.
                double heightTop = finalSize.Height - HAND_HEIGHT;
                double slideHeight = (1 - INCREASE_RATE) * heightTop;
                double slideOffset = slideHeight + HAND_HEIGHT2;
                rectUp.Arrange(new Rect(0, 0, finalSize.Width, slideOffset - HAND_HEIGHT2));
      
                rectDown.Arrange(new Rect(0, HAND_HEIGHT + slideHeight, finalSize.Width, heightTop * INCREASE_RATE));
              
                rectHand.Arrange(new Rect(0, slideOffset - HAND_HEIGHT2, finalSize.Width, HAND_HEIGHT));
            }
            return base.ArrangeOverride(finalSize);
        }
        public VTrack()
        {
            this.rectUp = null;

            this.rectHand = null;

            this.rectDown = null;
            this._visualChildren = null;
            this.SCALE_SHARP_X = 3;

            this.SCALE_SHARP_Y = 10;
            this.HillRate = 0d;

            this.HAND_HEIGHT = 12;
        }
    }
}
