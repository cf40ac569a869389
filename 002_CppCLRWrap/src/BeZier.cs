/*
 * Draws a filled hill along one edge of the control from two cubic Bézier segments, and reshapes
 * it to follow a pointer position. OnApplyTemplate supplies a template if none is set and caches
 * its path figure and two segments. ArrangeOverride records the arranged size and flattens the
 * hill whenever that size changes. UpdateBezier scales the pointer's offset from the chosen edge
 * into an apex point, clamps it to HillHeight and stores the resulting fraction in HillRate, which
 * isFull tests. adjustTop then writes the start point and all six control points, so the template
 * parts must be found before either update method runs.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Markup;
namespace CppCLRWrap
{
    public class BeZier: System.Windows.Controls.Control
    {
        /// <summary>
        /// Registered without metadata, so Direction defaults to ExpandDirection.Down, the enum's
        /// zero value; it selects the edge the hill rises from. With no change callback, a new
        /// direction shows only after the next UpdateBezier or reset_point.
        /// </summary>
        public static DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(ExpandDirection), typeof(BeZier));

        /// <summary>
        /// Distance along the edge between the apex and each of its two neighbouring control
        /// points; larger values give a broader, rounder top. Like the other int properties here, a
        /// change has no callback and shows on the next redraw.
        /// </summary>
        public static DependencyProperty TopWillProperty = DependencyProperty.Register("TopWill", typeof(int), typeof(BeZier), new PropertyMetadata(50));

        /// <summary>
        /// Distance along the edge from each base corner to the control point beside it.
        /// </summary>
        public static DependencyProperty BottomWillProperty = DependencyProperty.Register("BottomWill", typeof(int), typeof(BeZier), new PropertyMetadata(50));

        /// <summary>
        /// Upper bound on how far the apex may move away from its edge, and the denominator of
        /// HillRate.
        /// </summary>
        public static DependencyProperty HillHeightProperty = DependencyProperty.Register("HillHeight", typeof(int), typeof(BeZier), new PropertyMetadata(40));
       

        /// <summary>
        /// Template parts looked up in OnApplyTemplate; they are null until then, and adjustTop
        /// dereferences bstart, bup and bdown (and curPath in the Left case) without checks.
        /// </summary>
        public System.Windows.Shapes.Path curPath;

        public System.Windows.Media.PathFigure bstart;

        /// <summary>
        /// bup runs from the start corner to the apex, and bdown runs from the apex to the opposite
        /// corner.
        /// </summary>
        public BezierSegment bup;

        public BezierSegment bdown;


        /// <summary>
        /// Divisor for the pointer's offset across the edge. With the default 10, a pointer 80
        /// units inside a bottom edge lifts the apex 8 units.
        /// </summary>
        public double SCALE_SHARP_X;

        /// <summary>
        /// Divisor for the pointer's offset along the edge from its midpoint, so by default the
        /// apex follows sideways movement at one tenth of its size.
        /// </summary>
        public double SCALE_SHARP_Y;


        /// <summary>
        /// Apex distance from its edge divided by HillHeight, written only by UpdateBezier. It is 0
        /// when flat and reaches 1 once the clamp applies.
        /// </summary>
        public double   HillRate ;

        /// <summary>
        /// Last arranged size. Every edge and midpoint calculation reads it, and ArrangeOverride
        /// compares against it to detect resizes. It starts at 0 by 0.
        /// </summary>
        public Size _innerSize;



        static BeZier()
        {
            // Makes WPF look up a theme style keyed by this type; when none supplies a template,
            // OnApplyTemplate builds one from XAML text.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BeZier), new FrameworkPropertyMetadata(typeof(BeZier)));
        }

        public BeZier()
        { 
            this.curPath = null;
            this.bstart = null;
            this.bup = null;
            this.bdown = null;
            this.SCALE_SHARP_X = 10D;
            this.SCALE_SHARP_Y = 10D;
            this.HillRate = 0;
        }

        public ExpandDirection Direction{
            get { return (ExpandDirection)GetValue(DirectionProperty); }
            set{SetValue(DirectionProperty, value);}
        }
        public int TopWill
        {
            get { return (int)GetValue(TopWillProperty); }
            set { SetValue(TopWillProperty, value); }
        }
        public int  BottomWill{
            get { return (int)GetValue(BottomWillProperty); }
            set { SetValue(BottomWillProperty, value); }
        }
        public int  HillHeight{
            get { return (int)GetValue(HillHeightProperty); }
            set { SetValue(HillHeightProperty, value); }
        }

        /// <summary>
        /// True once the apex covers more than 80 percent of HillHeight, for example more than 32
        /// units with the default 40. It reflects only the last UpdateBezier call.
        /// </summary>
        public bool isFull()
        {

            return HillRate > 0.8;
        }
        /// <summary>
        /// Maps a point in control coordinates to the hill's apex, stores HillRate and redraws. It
        /// always returns 0.
        /// </summary>
        public  int UpdateBezier(Point newpoint)
        {
            double WIDTH = _innerSize.Width;
            double HEIGHT = _innerSize.Height;
            Point righttop = newpoint;

            double MAX_HEIGHT = HillHeight; //小山的高度

            switch (Direction)
            {
                case ExpandDirection.Down:
                    {
                        // Pointer beyond the bottom edge: the apex goes back to the edge's
                        // midpoint, giving a flat hill and HillRate 0.
                        if (newpoint.Y > HEIGHT)
                        {
                            righttop.Y = HEIGHT;
                            righttop.X = _innerSize.Width * 0.5;
                        }
                        else
                        {
                            // Take a 200×100 control with HillHeight 40. Pointer (150, 20) gives
                            // DELT_Y -80, so apex Y = max(60, 92) = 92, apex X = 100 + 50/10 =
                            // 105, H = 8 and HillRate = 0.2. A pointer at Y -500 hits the clamp at
                            // 60, giving HillRate 1.
                            double DELT_Y = newpoint.Y - HEIGHT;
                            righttop.Y = Math.Max(HEIGHT - MAX_HEIGHT, (DELT_Y / SCALE_SHARP_X) + HEIGHT); //这里表示最高高度
                            double DELT_X = newpoint.X - (WIDTH * 0.5);
                            righttop.X = DELT_X / SCALE_SHARP_Y + WIDTH * 0.5;
                        }
                        double H = HEIGHT - righttop.Y; //向上隆
                        HillRate = H / MAX_HEIGHT;
                    }
                    break;
                case ExpandDirection.Up:
                    {
                        // Mirror of Down for the top edge: the apex Y is itself the height,
                        // clamped to HillHeight, so pointer Y 30 gives 3 and HillRate 0.075.
                        if (newpoint.Y < 0)
                        {
                            righttop.Y = 0;
                            righttop.X = _innerSize.Width * 0.5;
                        }
                        else
                        {
                            righttop.Y = Math.Min(MAX_HEIGHT, (newpoint.Y) / SCALE_SHARP_X);
                            double DELT_X = newpoint.X - (WIDTH * 0.5);
                            righttop.X = DELT_X / SCALE_SHARP_Y + WIDTH * 0.5;
                        }
                        HillRate = righttop.Y / MAX_HEIGHT;
                    }
                    break;
                case ExpandDirection.Left:
                    {
                        // Left edge: X and Y swap roles, and any pointer X of 400 or more pins the
                        // apex at HillHeight with the default values.
                        if (newpoint.X < 0)
                        {    
                            righttop.X = 0;
                            righttop.Y = _innerSize.Height * 0.5;
                        }
                        else
                        {
                            righttop.X = Math.Min(MAX_HEIGHT, newpoint.X  / SCALE_SHARP_X);
                            double DELT_Y = newpoint.Y - (HEIGHT * 0.5);
                            righttop.Y = DELT_Y / SCALE_SHARP_Y + HEIGHT * 0.5;
                        }
                        HillRate = righttop.X / MAX_HEIGHT;
                    }
                    break;
                case ExpandDirection.Right:
                    {
                        // Right edge mirrors Down horizontally; the apex X is kept at or above
                        // WIDTH - HillHeight.
                        if (newpoint.X > WIDTH)
                        {
                            righttop.X = WIDTH;
                            righttop.Y = _innerSize.Height * 0.5;
                        }
                        else
                        {
                            double DELT_X = newpoint.X - (WIDTH);
                            righttop.X = Math.Max(WIDTH - MAX_HEIGHT, (DELT_X / SCALE_SHARP_X) + WIDTH); //这里表示最高高度
                            double DELT_Y = newpoint.Y - (HEIGHT * 0.5);
                            righttop.Y = DELT_Y / SCALE_SHARP_Y + HEIGHT * 0.5;
                        }
                        double W = WIDTH - righttop.X; //向上隆
                        HillRate = W / MAX_HEIGHT;
                    }
                    break;
            }
            adjustTop(righttop);
            return 0;
        }
        /// <summary>
        /// Uses the event's position when one is given; otherwise it reads the current mouse
        /// position relative to this control.
        /// </summary>
        public int UpdateBezier(System.Windows.Input.MouseEventArgs e)
        {
           
           
           Point newpoint ;
           if (e != null)
           {
             newpoint = e.GetPosition(this);
           }
           else
           { 
             newpoint = Mouse.GetPosition(this);
           }
           return this.UpdateBezier(newpoint); 
        }


        /// <summary>
        /// Rebuilds the outline from the apex. Each segment's control point next to the apex shares
        /// the apex's Y (or X for Left and Right), so the two halves meet with a flat, smooth top.
        /// </summary>
        private void adjustTop(Point righttop)
        {
            double WIDTH = _innerSize.Width;
            double HEIGHT = _innerSize.Height;
            switch (Direction)
            {
                case ExpandDirection.Down:
                    {
                        // For a 200×100 control with the defaults and apex (105, 92), bup uses
                        // (50,100), (55,92), (105,92), and bdown uses (155,92), (150,100),
                        // (200,100).
                        bstart.StartPoint = new Point(0, HEIGHT);
                        bup.Point1 = new Point(BottomWill, HEIGHT);
                        bup.Point2 = new Point((righttop.X) - TopWill, righttop.Y);
                        bup.Point3 = new Point(righttop.X, righttop.Y);

                        bdown.Point1 = new Point((righttop.X) + TopWill, righttop.Y);
                        bdown.Point2 = new Point(WIDTH - BottomWill, HEIGHT);
                        bdown.Point3 = new Point(WIDTH, HEIGHT);
                    }
                    break;
                case ExpandDirection.Up:
                    {
                        bstart.StartPoint = new Point(0, 0);
                        bup.Point1 = new Point(BottomWill, 0);
                        bup.Point2 = new Point(righttop.X - TopWill, righttop.Y);
                        bup.Point3 = new Point(righttop.X, righttop.Y);
                        bdown.Point1 = new Point(righttop.X + TopWill, righttop.Y);
                        bdown.Point2 = new Point(WIDTH - BottomWill, 0);
                        bdown.Point3 = new Point(WIDTH, 0);
                        Console.WriteLine("{0} {1} {2}", bstart.StartPoint, BottomWill, righttop);
                    }
                    break;
                case ExpandDirection.Left:
                    {
                        bstart.StartPoint = new Point(0, 0);
                        bup.Point1 = new Point(0, BottomWill);
                        bup.Point2 = new Point(righttop.X, righttop.Y - TopWill);
                        bup.Point3 = new Point(righttop.X, righttop.Y);
                        bdown.Point1 = new Point(righttop.X, righttop.Y + TopWill);
                        bdown.Point2 = new Point(0 ,  HEIGHT - BottomWill);
                        bdown.Point3 = new Point(0, HEIGHT);
                        curPath.UpdateLayout();
                    }
                    break;
                case ExpandDirection.Right:
                    {
                        bstart.StartPoint = new Point(WIDTH , 0);
                        bup.Point1 = new Point(WIDTH, BottomWill);
                        bup.Point2 = new Point(righttop.X, righttop.Y - TopWill);
                        bup.Point3 = new Point(righttop.X, righttop.Y);
                        bdown.Point1 = new Point(righttop.X, righttop.Y + TopWill);
                        bdown.Point2 = new Point(WIDTH , HEIGHT - BottomWill);
                        bdown.Point3 = new Point(WIDTH, HEIGHT);
                    }
                    break;
            }
            // Forces layout at once so the changed geometry is arranged before returning.
            this.UpdateLayout();
        }

        /// <summary>
        /// Flattens the hill by placing the apex at the midpoint of the chosen edge, so both
        /// segments lie along that edge. HillRate is left as it was.
        /// </summary>
        public void reset_point()
        {
           
            double WIDTH = _innerSize.Width;
            double HEIGHT = _innerSize.Height;
            Point p = new Point(0, 0);
            switch (Direction)
            {
                case ExpandDirection.Down:
                    {
                        p.X = WIDTH * 0.5;
                        p.Y = HEIGHT;
                    }
                    break;
                case ExpandDirection.Up:
                    {
                        p.X = WIDTH * 0.5;
                        p.Y = 0;
                    }
                    break;
                case ExpandDirection.Left:
                    {
                        p.X = 0; 
                        p.Y = HEIGHT * 0.5;
                    }
                    break;
                case ExpandDirection.Right:
                    {
                        p.X = WIDTH;
                        p.Y = HEIGHT * 0.5;
                    }
                    break;

            }
            adjustTop(p);
            curPath.UpdateLayout();
        }

        /// <summary>
        /// Resets the shape only when the size differs from the stored one, so arrange passes at
        /// the same size keep a pointer-driven hill.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            
            Size retVal = base.ArrangeOverride(arrangeBounds);
            if (_innerSize == arrangeBounds) return retVal;
            
            _innerSize = arrangeBounds;
            this.reset_point();
           
            return retVal;
        }


        /// <summary>
        /// A template from a style is used as is, but it must name a Path "myPath", a PathFigure
        /// "bstart" and BezierSegments "bup" and "bdown". A wrong type throws on the cast, and a
        /// missing name leaves the field null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if(this.Template ==null)
            {
                // The starting points in this markup last only until the first arrange, when
                // reset_point rewrites them for the real size.
                string data = "<ControlTemplate  xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'  > " + 
                        "<Border BorderBrush='Red' BorderThickness='0' >" +
                                "      <Path x:Name=\"myPath\"  Stroke=\"Black\" StrokeThickness=\"0\" Fill=\"Black\"> "  +
                                        "            <Path.Data> "  +
                                        "                <PathGeometry> " +
                                        "                    <PathFigure x:Name=\"bstart\" StartPoint=\"10, 100\"> "  +
                                        "                       <BezierSegment x:Name=\"bup\" Point1=\"80, 100\" Point2=\"200, 150\" Point3=\"250, 150\"></BezierSegment> " +
                                        "                       <BezierSegment  x:Name=\"bdown\" Point1=\"300, 150\" Point2=\"420, 100\" Point3=\"500, 100\"></BezierSegment> " + 
                                        "                  </PathFigure> "  +
                                        "               </PathGeometry> "  +
                                        "           </Path.Data> "  +
                                        "       </Path> "  +
                        "   </Border> " +
                                   "</ControlTemplate> ";

                this.Template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(data);
            }
            
            // Passing this as templated parent resolves the names inside this control's applied
            // template.
            this.curPath = (Path)this.Template.FindName("myPath" ,this);
            this.bstart = (PathFigure)this.Template.FindName("bstart", this);
            this.bup = (BezierSegment)this.Template.FindName("bup", this);
            this.bdown = (BezierSegment)this.Template.FindName("bdown", this);


          
        }
    }
}
