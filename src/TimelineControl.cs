/*
 * Draws a horizontal time ruler for one Storyboard and lets the user scrub through it by dragging
 * with the left mouse button. Assigning Storyboard walks the storyboard's child timelines to find
 * the earliest begin and the latest end, picks a pixels-per-second scale from that span, and sizes
 * a horizontal ScrollBar, which is the control's only visual child. OnRender then paints
 * whole-second and quarter-second marks and a current-time marker. The mouse handlers turn a
 * pointer position back into a time and seek the storyboard there. TimeAtPos and PosAtTime are the
 * shared mapping between pixels and time: time zero sits RULER_MARGIN pixels from the left,
 * shifted by the scroll offset. Both painting and scrubbing need StoryboardContainer as well as
 * Storyboard to be set.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Input;

namespace XamlView
{
    #region ViewRoot controls

    /// <summary>
    /// Summary description for TimelineControl.
    /// </summary>
    internal class TimelineControl : Control
    {
        /// <summary>
        /// Starts at 10 snaps and 50 pixels per second, the same scale ResetLayout uses for spans
        /// over five seconds. It builds every brush and pen once for reuse by PaintRuler and
        /// creates the scroll bar as a child element.
        /// </summary>
        public TimelineControl()
        {
            m_nSnapsPerSec = 10;
            m_dblPelsPerSec = 50.0;

            // Each element has a normal colour and a darker Outbounds colour. The Outbounds colour
            // is used outside the storyboard's range, or when no storyboard is active.
            m_brushBackground = new SolidColorBrush(Color.FromRgb(26, 26, 26));
            m_penBackground = new Pen(m_brushBackground, 1.0);
            m_brushGridBackground = new SolidColorBrush(Color.FromRgb(61, 61, 61));
            m_penGridBackground = new Pen(m_brushGridBackground, 1.0);
            m_brushGridBackgroundOutbounds = new SolidColorBrush(Color.FromRgb(30, 30, 30));
            m_penGridBackgroundOutbounds = new Pen(m_brushGridBackgroundOutbounds, 1.0);
            m_brushGridBorderLine = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            m_penGridBorderLine = new Pen(m_brushGridBorderLine, 1.0);
            m_brushGridLine = new SolidColorBrush(Color.FromRgb(118, 118, 118));
            m_penGridLine = new Pen(m_brushGridLine, 2.0);
            m_brushGridLineOutbounds = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            m_penGridLineOutbounds = new Pen(m_brushGridLineOutbounds, 2.0);
            m_brushGridLineThin = new SolidColorBrush(Color.FromRgb(170, 170, 170));
            m_penGridLineThin = new Pen(m_brushGridLineThin, 1.0);
            m_brushGridLineThinOutbounds = new SolidColorBrush(Color.FromRgb(100, 100, 100));
            m_penGridLineThinOutbounds = new Pen(m_brushGridLineThinOutbounds, 1.0);
            m_brushGridTickText = new SolidColorBrush(Color.FromRgb(169, 169, 169));
            m_brushGridTickTextOutbounds = new SolidColorBrush(Color.FromRgb(99, 99, 99));
            m_brushCurrentTime = new SolidColorBrush(Color.FromRgb(255, 207, 0));
            m_penCurrentTime = new Pen(m_brushCurrentTime, 2.0);

            // Marker drawn above the grid at the storyboard's current time, loaded from the
            // application's Resources folder through a pack URI.
            m_imgCurrentTime = new Image();
            m_imgCurrentTime.Source = new BitmapImage(new Uri("pack://application:,,/Resources/CurrentTime.png"));
            // Measures the height of a tick label for time zero, using the control's font
            // properties at this moment. MeasureOverride reserves this height, so later font
            // changes do not change the reserved space.
            FormattedText formattedText = FormatTickText(thisTypeFace(), m_brushGridTickText, new TimeSpan(0));
            m_dblGridTickTextHeight = formattedText.Height;

            this.Focusable = false;

            // The scroll offset is in pixels. RecalcLayout sets Maximum to the part of the ruler
            // that is wider than the control, and TimeAtPos and PosAtTime add or subtract Value.
            m_scrollBar = new ScrollBar();
            m_scrollBar.Orientation = Orientation.Horizontal;
            m_scrollBar.Focusable = false;
            m_scrollBar.VerticalAlignment = VerticalAlignment.Bottom;
            m_scrollBar.Scroll += new ScrollEventHandler(OnScroll);
            // Arrow clicks move 5 pixels and track clicks move 25 pixels, which at 100 pixels per
            // second is 0.05 s and 0.25 s.
            m_scrollBar.SmallChange = 5.0;
            m_scrollBar.LargeChange = 25.0;

            // Registering the scroll bar as both a visual and a logical child lets it render and
            // receive input through VisualChildrenCount and GetVisualChild. It also lets the
            // scroll bar inherit properties from this control.
            this.AddVisualChild(m_scrollBar);
            this.AddLogicalChild(m_scrollBar);

            // Mouse down starts a scrub and captures the mouse, mouse move keeps scrubbing while
            // captured, and mouse up releases capture. A size change recomputes the scroll range.
            this.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            this.MouseUp += new MouseButtonEventHandler(OnMouseUp);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        #region public properties

        //------------------------------------------------------
        //
        //  Public properties.
        //
        //------------------------------------------------------

        public FrameworkElement StoryboardContainer
        {
            get { return m_storyBoardContainer; }
            set { m_storyBoardContainer = value; }
        }

        /// <summary>
        /// Optional. When set, PaintRuler asks it whether the storyboard can be shown, and draws a
        /// message instead of the ruler if it cannot.
        /// </summary>
        public ViewWindow OwnerWindow
        {
            get { return m_ownerWindow; }
            set { m_ownerWindow = value; }
        }

        /// <summary>
        /// Moves the CurrentTimeInvalidated subscription from the old storyboard to the new one, so
        /// the ruler repaints as the clock advances. It then recomputes the span, scale and scroll
        /// range. The removal works because a new delegate to the same method on the same object
        /// compares equal to the one that was added. Changes to the storyboard's children after
        /// assignment are only picked up when this property is assigned again.
        /// </summary>
        public Storyboard Storyboard
        {
            get { return m_storyBoard; }
            set
            {
                if (m_storyBoard != null)
                {
                    m_storyBoard.CurrentTimeInvalidated -= new EventHandler(OnCurrentTimeInvalidatedActiveStoryboard);
                }

                m_storyBoard = value;

                if (m_storyBoard != null)
                {
                    m_storyBoard.CurrentTimeInvalidated += new EventHandler(OnCurrentTimeInvalidatedActiveStoryboard);
                }

                // Resets the scroll position to zero and repaints.
                ResetLayout(true);
            }
        }

        /// <summary>
        /// Earliest BeginTime among the child timelines. It is null before a storyboard is
        /// assigned, and a storyboard with no children gives zero.
        /// </summary>
        public TimeSpan? StartTime
        {
            get { return m_timeStart; }
        }

        public TimeSpan? EndTime
        {
            get { return m_timeEnd; }
        }

        /// <summary>
        /// Returns zero instead of null when either end is unknown, which lets ResetLayout read
        /// Value without a check.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (m_timeStart == null || m_timeEnd == null) return new TimeSpan(0);
                return m_timeEnd - m_timeStart;
            }
        }

        /// <summary>
        /// Length of one snap step: 1/40 s, 1/20 s or 1/10 s for the scales ResetLayout chooses.
        /// For example, 10 snaps per second gives 0.1 s.
        /// </summary>
        public TimeSpan? SingleSnapDuration
        {
            get
            {
                return TimeSpan.FromSeconds(1.0 / m_nSnapsPerSec);
            }
        }

        #endregion

        #region protected methods

        //------------------------------------------------------
        //
        //  Protected Methods
        //
        //------------------------------------------------------

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The ruler is drawn into this element's own render data, so the scroll bar child
            // draws on top of it.
            PaintRuler(drawingContext);
        }

        /// <summary>
        /// Fires as the storyboard clock moves, so the current-time marker is repainted.
        /// </summary>
        private void OnCurrentTimeInvalidatedActiveStoryboard(Object Sender, EventArgs args)
        {
            this.InvalidateVisual();
        }

        // Control
        protected override int VisualChildrenCount
        {
            // The scroll bar is the only visual child; the ruler itself is drawn in OnRender.
            get
            {
                return 1;
            }
        }

        // Control
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the scroll bar.
            if (index != 0) throw new ArgumentOutOfRangeException("index");
            return m_scrollBar;
        }

        // UIElement
        protected override Size MeasureOverride(Size constraint)
        {
            Size desiredSize = new Size(0, 0);

            // Width comes from the scroll bar alone. Height stacks the scroll bar, the label
            // margin, the truncated label height and the grid strip. For a scroll bar 17 pixels
            // high and labels 14.6 pixels high, this is 17 + 10 + 14 + 18 = 59.
            m_scrollBar.Measure(constraint);
            desiredSize = m_scrollBar.DesiredSize;
            desiredSize.Height += TICK_TEXT_MARGIN + (int)m_dblGridTickTextHeight + GRID_HEIGHT;
            return desiredSize;
        }

        // UIElement
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The scroll bar gets the full rectangle, and its Bottom alignment places it at the
            // bottom at its desired height. PaintRuler finds the ruler area above it by
            // subtracting that height.
            Rect rc = new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height);
            m_scrollBar.Arrange(rc);

            return arrangeBounds;
        }

        #endregion

        #region private methods

        //------------------------------------------------------
        //
        //  Private Methods
        //
        //------------------------------------------------------

        private void ResetLayout(bool bRepaint)
        {
            // The scroll offset is reset before the width changes, so no offset left over from the
            // old storyboard shifts the new ruler.
            m_scrollBar.Value = 0;

            // Fills m_timeStart and m_timeEnd; with no storyboard, both stay null.
            CalculateStoryboardTimespan();

            // Lifted subtraction gives null if either end is null, and then the previous scale is
            // kept. For example, spans of 0.8 s, 3 s and 12 s get 200, 100 and 50 pixels per
            // second. A zero span also gets 200.
            TimeSpan? duration = m_timeEnd - m_timeStart;
            if (duration != null)
            {
                if (((TimeSpan)duration).TotalSeconds <= 1)
                {
                    m_nSnapsPerSec = 40;
                    m_dblPelsPerSec = 200.0;
                }
                else if (((TimeSpan)duration).TotalSeconds <= 5)
                {
                    m_nSnapsPerSec = 20;
                    m_dblPelsPerSec = 100.0;
                }
                else
                {
                    m_nSnapsPerSec = 10;
                    m_dblPelsPerSec = 50.0;
                }
            }

            // Duration is never null, so .Value holds. Positions count from time zero, so the
            // start is added: a 4 s animation from zero at 100 pixels per second gives
            // 4 * 100 + 18 = 418.
            m_dblRulerWidth = m_dblPelsPerSec * (Duration.Value + m_timeStart.GetValueOrDefault()).TotalSeconds + GRID_HEIGHT;

            RecalcLayout(bRepaint);
        }

        /// <summary>
        /// Scrolling is only needed when the ruler is wider than the control. A 418-pixel ruler in
        /// a 300-pixel control gives Maximum 118, while a 500-pixel control gives 0. Setting
        /// ViewportSize to the control width sizes the thumb relative to that range.
        /// </summary>
        private void RecalcLayout(bool bRepaint)
        {
            // recalc
            if (RenderSize.Width < m_dblRulerWidth)
            {
                m_scrollBar.Maximum = m_dblRulerWidth - this.RenderSize.Width;
            }
            else
            {
                m_scrollBar.Maximum = 0.0;
            }
            m_scrollBar.ViewportSize = this.RenderSize.Width;

            // OnSizeChanged passes false, and ResetLayout passes its own flag through.
            if (bRepaint) this.InvalidateVisual();
        }

        /// <summary>
        /// Takes the union of the direct child timelines' ranges. The start is the least BeginTime,
        /// and the end is the greatest BeginTime plus that child's length. A child's length is its
        /// Duration when that is a fixed TimeSpan. Otherwise it comes from the last key frame for
        /// the key-frame animation types listed below, and otherwise it is zero.
        /// </summary>
        private void CalculateStoryboardTimespan()
        {
            // Cleared first, so a missing storyboard leaves both ends null, which ResetLayout and
            // Duration treat as no span.
            m_timeStart = m_timeEnd = null;

            if (m_storyBoard != null)
            {
                foreach (Timeline timeline in m_storyBoard.Children)
                {
                    // Get this timeline's complete duration from natural duration plus repeat count
                    TimeSpan? timeComplete = null;
                    // A Duration of Automatic or Forever has no TimeSpan, so the key-frame
                    // branches below are tried only in those cases.
                    if (timeline.Duration.HasTimeSpan)
                    {
                        timeComplete = timeline.Duration.TimeSpan;
                    }
                    else if (timeline is BooleanAnimationUsingKeyFrames)
                    {
                        BooleanAnimationUsingKeyFrames animation = (BooleanAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            BooleanKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            // Without a fixed Duration, the length is the KeyTime of the last
                            // frame in the collection, as key times count from BeginTime. A
                            // uniform, paced or percent KeyTime has no TimeSpan and leaves the
                            // length unknown. The same rule repeats for each key-frame type.
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is ByteAnimationUsingKeyFrames)
                    {
                        ByteAnimationUsingKeyFrames animation = (ByteAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            ByteKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is CharAnimationUsingKeyFrames)
                    {
                        CharAnimationUsingKeyFrames animation = (CharAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            CharKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is ColorAnimationUsingKeyFrames)
                    {
                        ColorAnimationUsingKeyFrames animation = (ColorAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            ColorKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is DecimalAnimationUsingKeyFrames)
                    {
                        DecimalAnimationUsingKeyFrames animation = (DecimalAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            DecimalKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is DoubleAnimationUsingKeyFrames)
                    {
                        DoubleAnimationUsingKeyFrames animation = (DoubleAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            DoubleKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Int16AnimationUsingKeyFrames)
                    {
                        Int16AnimationUsingKeyFrames animation = (Int16AnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Int16KeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Int32AnimationUsingKeyFrames)
                    {
                        Int32AnimationUsingKeyFrames animation = (Int32AnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Int32KeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Int64AnimationUsingKeyFrames)
                    {
                        Int64AnimationUsingKeyFrames animation = (Int64AnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Int64KeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is MatrixAnimationUsingKeyFrames)
                    {
                        MatrixAnimationUsingKeyFrames animation = (MatrixAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            MatrixKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is ObjectAnimationUsingKeyFrames)
                    {
                        ObjectAnimationUsingKeyFrames animation = (ObjectAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            ObjectKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Point3DAnimationUsingKeyFrames)
                    {
                        Point3DAnimationUsingKeyFrames animation = (Point3DAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Point3DKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is PointAnimationUsingKeyFrames)
                    {
                        PointAnimationUsingKeyFrames animation = (PointAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            PointKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is QuaternionAnimationUsingKeyFrames)
                    {
                        QuaternionAnimationUsingKeyFrames animation = (QuaternionAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            QuaternionKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is RectAnimationUsingKeyFrames)
                    {
                        RectAnimationUsingKeyFrames animation = (RectAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            RectKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Rotation3DAnimationUsingKeyFrames)
                    {
                        Rotation3DAnimationUsingKeyFrames animation = (Rotation3DAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Rotation3DKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is SingleAnimationUsingKeyFrames)
                    {
                        SingleAnimationUsingKeyFrames animation = (SingleAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            SingleKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is SizeAnimationUsingKeyFrames)
                    {
                        SizeAnimationUsingKeyFrames animation = (SizeAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            SizeKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is StringAnimationUsingKeyFrames)
                    {
                        StringAnimationUsingKeyFrames animation = (StringAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            StringKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is Vector3DAnimationUsingKeyFrames)
                    {
                        Vector3DAnimationUsingKeyFrames animation = (Vector3DAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            Vector3DKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }
                    else if (timeline is VectorAnimationUsingKeyFrames)
                    {
                        VectorAnimationUsingKeyFrames animation = (VectorAnimationUsingKeyFrames)timeline;
                        if (animation.KeyFrames.Count > 0)
                        {
                            VectorKeyFrame keyFrame = animation.KeyFrames[animation.KeyFrames.Count - 1];
                            if (keyFrame.KeyTime.Type == KeyTimeType.TimeSpan) timeComplete = keyFrame.KeyTime.TimeSpan;
                        }
                    }

                    // A timeline whose length could not be found counts as a point at its
                    // BeginTime. For example, a child with BeginTime 2 s and Duration 3 s spans 2
                    // s to 5 s.
                    if (timeComplete == null) timeComplete = TimeSpan.Zero;

                    // The first child seeds both ends, and later children widen them through min
                    // and max. Children spanning 2–5 s and 1–4 s give a result of 1–5 s.
                    if (m_timeStart == null)
                    {
                        m_timeStart = timeline.BeginTime;
                        m_timeEnd = m_timeStart + timeComplete;
                    }
                    else
                    {
                        // A null BeginTime makes both of these values null through lifted
                        // arithmetic.
                        TimeSpan? timelineStart = timeline.BeginTime;
                        TimeSpan? timelineEnd = timeline.BeginTime + timeComplete;
                        m_timeStart = min(m_timeStart, timelineStart);
                        m_timeEnd = max(m_timeEnd, timelineEnd);
                    }
                }

                // An empty Children collection leaves both ends null. They become zero, so a
                // storyboard with no children still yields a zero-length span.
                if (m_timeStart == null && m_timeEnd == null) m_timeStart = m_timeEnd = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// A lifted comparison with a null operand is false, so this returns Out whenever either
        /// argument is null.
        /// </summary>
        private TimeSpan? min(TimeSpan? In, TimeSpan? Out)
        {
            if (In < Out) return In;
            return Out;
        }

        /// <summary>
        /// As in min, a null operand makes the comparison false, so In is returned.
        /// </summary>
        private TimeSpan? max(TimeSpan? In, TimeSpan? Out)
        {
            if (In < Out) return Out;
            return In;
        }

        /// <summary>
        /// Paints from back to front: background, top border, grid strip, out-of-range shading,
        /// tick marks with a label every second, then the current-time marker. Without both a
        /// storyboard and its container, only the empty grid is drawn, in the out-of-range colours.
        /// </summary>
        private void PaintRuler(DrawingContext dc)
        {
            bool bActiveStoryboard = m_storyBoardContainer != null && m_storyBoard != null;
            // The ruler is everything above the scroll bar, and the grid strip is its bottom
            // GRID_HEIGHT pixels.
            Rect rcRuler = new Rect(0.0, 0.0, RenderSize.Width, RenderSize.Height - m_scrollBar.DesiredSize.Height);

            // draw Background
            dc.DrawRectangle(m_brushBackground, m_penBackground, rcRuler);

            // draw ruler border
            dc.DrawLine(m_penGridBorderLine, rcRuler.TopLeft, rcRuler.TopRight);

            // draw grid
            Rect rcGrid = new Rect(rcRuler.Left, rcRuler.Bottom - GRID_HEIGHT, rcRuler.Width, GRID_HEIGHT);
            dc.DrawRectangle(bActiveStoryboard ? m_brushGridBackground : m_brushGridBackgroundOutbounds, bActiveStoryboard ? m_penGridBackground : m_penGridBackgroundOutbounds, rcGrid);

            if (!bActiveStoryboard) return;

            // If the active storyboard has no displayable duration, just display an error
            if (m_ownerWindow != null && m_ownerWindow.IsNonInteractiveStoryBoard(m_storyBoard))
            {
                // The message is centred horizontally, and its top sits TICK_TEXT_MARGIN - 5 = 5
                // pixels below the ruler top.
                FormattedText formattedText = new FormattedText("The active storyboard has no displayable duration.", System.Globalization.CultureInfo.CurrentCulture,
                     FlowDirection.LeftToRight, thisTypeFace(), 11.0, m_brushGridTickText);
                Point pointText = new Point(rcRuler.Left + (rcRuler.Width - formattedText.Width) / 2, rcRuler.Top + TICK_TEXT_MARGIN - 5);
                dc.DrawText(formattedText, pointText);
                return;
            }

            // Clip so we don't draw too close
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rcRuler);
            // The Pop at the end removes this clip. Both early returns come before this push, so
            // push and pop stay paired.
            dc.PushClip(rectangleGeometry);

            // Finds the time at the left edge of the visible ruler and drops everything below
            // whole seconds, so ticks start on a whole second at or left of the margin. For
            // example, a scroll of 130 at 100 pixels per second gives 1.3 s, truncated to 1 s and
            // drawn at 100 - 130 + 9 = -21.
            TimeSpan? timeSnapped = TimeAtPos(RULER_MARGIN);
            TimeSpan? timeTick = new TimeSpan(timeSnapped.Value.Days, timeSnapped.Value.Hours, timeSnapped.Value.Minutes, timeSnapped.Value.Seconds, 0);

            double dblTickPosX = PosAtTime(timeTick);
            // X position where the storyboard ends; ticks and shading past it use the out-of-range
            // colours.
            double dblMarginPosEndX = PosAtTime(EndTime);

            // Paint out of bounds area
            if (dblMarginPosEndX < rcRuler.Right)
            {
                // Shades the grid from the end position to the right edge.
                Rect rc = new Rect(dblMarginPosEndX, rcGrid.Top, rcGrid.Width - dblMarginPosEndX, rcGrid.Height);
                dc.DrawRectangle(m_brushGridBackgroundOutbounds, m_penGridBackgroundOutbounds, rc);
            }
            // While the scroll offset is smaller than the margin, part of the left margin before
            // time zero is visible, and it is shaded. At offset 0, that is the first 9 pixels.
            if (m_scrollBar.Value < RULER_MARGIN)
            {
                Rect rc = new Rect(rcRuler.Left, rcGrid.Top, RULER_MARGIN-m_scrollBar.Value, rcGrid.Height);
                dc.DrawRectangle(m_brushGridBackgroundOutbounds, m_penGridBackgroundOutbounds, rc);
            }

            int nStoryboardSubmarkCount = 0;
            // Snap every second
            TimeSpan? snap = TimeSpan.FromSeconds(1.0);
            // Four marks per second; at 50 pixels per second they are 12.5 pixels apart.
            double dblTicksAlongX = m_dblPelsPerSec / 4.0;

            // Draw marks along X
            Point pointTickTextPosition = new Point(0, rcRuler.Top + TICK_TEXT_MARGIN - 2);
            // Whole-second marks run from 2 pixels above the grid down to its bottom. Quarter and
            // half marks run from 2 pixels above the grid to its top. Labels sit TICK_TEXT_MARGIN
            // - 2 = 8 pixels below the ruler top.
            Point pointGridPosition1 = new Point(0, rcGrid.Top - 2);
            Point pointGridPosition2 = new Point(0, rcGrid.Bottom);
            Point pointGridPosition3 = new Point(0, rcGrid.Top);
            Typeface typeface = thisTypeFace();
            // Stops at the right edge of the control; marks left of zero are hidden by the clip.
            while (dblTickPosX < RenderSize.Width)
            {
                pointGridPosition3.X = pointGridPosition2.X = pointGridPosition1.X = dblTickPosX;

                // A strict comparison, so a mark exactly at the end still uses the normal colours.
                bool bOutOfBounds = dblTickPosX > dblMarginPosEndX;

                // The counter runs from 0 to 3 within each second; 0 gets the long line and a
                // label centred on it.
                if (nStoryboardSubmarkCount == 0) // Line + (0.25, 0.50, 0.75, 1) + Time
                {
                    dc.DrawLine(bOutOfBounds ? m_penGridLineOutbounds : m_penGridLine, pointGridPosition1, pointGridPosition2);

                    FormattedText formattedText = FormatTickText(typeface, bOutOfBounds ? m_brushGridTickTextOutbounds : m_brushGridTickText, timeTick);

                    pointTickTextPosition.X = dblTickPosX - formattedText.Width / 2;
                    dc.DrawText(formattedText, pointTickTextPosition);
                }
                else if (nStoryboardSubmarkCount == 2) // Line (0.50)
                {
                    dc.DrawLine(bOutOfBounds ? m_penGridLineOutbounds : m_penGridLine, pointGridPosition1, pointGridPosition3);
                }
                else if (nStoryboardSubmarkCount == 1 || nStoryboardSubmarkCount == 3) // Line (0.25, 0.75)
                {
                    dc.DrawLine(bOutOfBounds ? m_penGridLineThinOutbounds : m_penGridLineThin, pointGridPosition1, pointGridPosition3);
                }

                nStoryboardSubmarkCount++;
                // After the fourth mark, the label time advances one second. This matches the next
                // whole-second mark, which lies 4 * m_dblPelsPerSec / 4 pixels further on.
                if (nStoryboardSubmarkCount > 3)
                {
                    nStoryboardSubmarkCount = 0;
                    timeTick += snap;
                }

                dblTickPosX += dblTicksAlongX;
            }

            // Line for CurrentTime
            TimeSpan? timeInStoryboard = m_storyBoard.GetCurrentTime(m_storyBoardContainer);

            // GetCurrentTime returns null when the storyboard's clock is not active for the
            // container, and then no marker is drawn.
            if (timeInStoryboard != null)
            {
                double dblPosCurrentTime = PosAtTime(timeInStoryboard);
                // The marker is drawn only strictly inside the ruler's horizontal extent, so a
                // current time scrolled out of view draws nothing.
                if (dblPosCurrentTime > rcRuler.Left && dblPosCurrentTime < rcRuler.Right)
                {
                    // The image is 12 pixels wide, centred on the time, and 4 pixels high,
                    // starting 3 pixels above the grid. A line through the full grid height
                    // follows it.
                    Rect rcImage = new Rect(dblPosCurrentTime - 6, rcGrid.Top - 3, 12, 6 - 2);
                    dc.DrawImage(m_imgCurrentTime.Source, rcImage);

                    Point ptStartLine = new Point(dblPosCurrentTime, rcGrid.Top);
                    Point ptEndLine = new Point(dblPosCurrentTime, rcGrid.Bottom);
                    dc.DrawLine(m_penCurrentTime, ptStartLine, ptEndLine);
                }
            }

            // Removes the clip pushed before the tick loop.
            dc.Pop();
        }

        /// <summary>
        /// Captures the mouse only when the press actually sought the storyboard, so presses
        /// outside the scrub area do not start a drag.
        /// </summary>
        private void OnMouseDown(Object Sender, RoutedEventArgs args)
        {
            if (ScrubToTime((MouseEventArgs)args)) CaptureMouse();
        }

        private void OnMouseUp(Object Sender, RoutedEventArgs args)
        {
            // Capturing with CaptureMode.None releases capture, which ends the drag.
            if (IsMouseCaptured) Mouse.Capture(this, CaptureMode.None);
        }

        private void OnMouseMove(Object Sender, RoutedEventArgs args)
        {
            // Mouse moves only scrub during a drag that OnMouseDown started.
            if (IsMouseCaptured) ScrubToTime((MouseEventArgs)args);
        }

        /// <summary>
        /// Seeks the storyboard to the time under the pointer while the left button is down, and
        /// reports whether it sought. Clicks must land inside the ruler area and, when the end of
        /// the storyboard is visible, to the left of it. During a captured drag the pointer is
        /// clamped into that area instead, so dragging past either edge holds the time at that
        /// edge.
        /// </summary>
        private bool ScrubToTime(MouseEventArgs mouseArgs)
        {
            if (m_storyBoard == null || m_storyBoardContainer == null) return false;

            if (mouseArgs.LeftButton == MouseButtonState.Pressed)
            {
                Rect rcBounds = new Rect(0.0, 0.0, RenderSize.Width, RenderSize.Height - m_scrollBar.DesiredSize.Height);
                double dblMarginPosEndX = PosAtTime(EndTime);
                // Left is 0, so the width becomes the end position. With the end at 409 pixels,
                // clicks right of 409 are ignored.
                if (dblMarginPosEndX < rcBounds.Right) rcBounds.Width = rcBounds.Left + dblMarginPosEndX;

                Point pointMousePosClient = mouseArgs.GetPosition(this);
                if (IsMouseCaptured)
                {
                    if (pointMousePosClient.X < rcBounds.Left) pointMousePosClient.X = rcBounds.Left;
                    else if (pointMousePosClient.X > rcBounds.Right) pointMousePosClient.X = rcBounds.Right;

                    if (pointMousePosClient.Y < rcBounds.Top) pointMousePosClient.Y = rcBounds.Top;
                    else if (pointMousePosClient.Y > rcBounds.Bottom) pointMousePosClient.Y = rcBounds.Bottom;
                }

                // Contains includes the edges, so a clamped point on the border still seeks.
                if (rcBounds.Contains(pointMousePosClient))
                {
                    // TimeAtPos maps any point left of the margin to zero and returns an unrounded
                    // time. The seek is measured from the storyboard's begin time.
                    TimeSpan? snapped = TimeAtPos(pointMousePosClient.X);
                    m_storyBoard.Seek(m_storyBoardContainer, (TimeSpan)snapped, TimeSeekOrigin.BeginTime);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the scroll range and viewport are updated here; no repaint is requested.
        /// </summary>
        private void OnSizeChanged(Object Sender, RoutedEventArgs args)
        {
            RecalcLayout(false);
        }

        /// <summary>
        /// While the thumb is dragged, the new value is written to the scroll bar before
        /// repainting, so PaintRuler reads the dragged offset.
        /// </summary>
        private void OnScroll(Object Sender, RoutedEventArgs args)
        {
            ScrollEventArgs e = (ScrollEventArgs)args;

            if (e.ScrollEventType == ScrollEventType.ThumbTrack)
            {
                m_scrollBar.Value = e.NewValue;
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Converts a control X coordinate to a time, the inverse of PosAtTime apart from the clamp
        /// at zero. The scroll offset is added only when the ruler is wider than the control. For
        /// example, at 50 pixels per second with offset 100, X = 59 gives 59 + 100 - 9 = 150
        /// pixels, which is 3 s. Any X left of the margin gives zero.
        /// </summary>
        private TimeSpan? TimeAtPos(double X)
        {
            if (m_dblRulerWidth > RenderSize.Width)
            {
                X += m_scrollBar.Value;
            }
            X -= RULER_MARGIN;
            if (X < 0.0) X = 0.0;
            double dblSeconds = X / m_dblPelsPerSec;

            return TimeSpan.FromSeconds(dblSeconds);
        }

        /// <summary>
        /// Converts a time to a control X coordinate: 3 s at 50 pixels per second with offset 100
        /// gives 150 - 100 + 9 = 59. The cast needs Time to have a value. Times count from zero,
        /// not from StartTime, so a storyboard beginning at 2 s starts 2 seconds' worth of pixels
        /// right of the margin.
        /// </summary>
        private double PosAtTime(TimeSpan? Time)
        {
            double dblPos = ((TimeSpan)Time).TotalSeconds * m_dblPelsPerSec;
            if (m_dblRulerWidth > RenderSize.Width)
            {
                dblPos -= m_scrollBar.Value;
            }
            dblPos += RULER_MARGIN;
            return dblPos;
        }

        /// <summary>
        /// Built from the control's current font properties on each call.
        /// </summary>
        private Typeface thisTypeFace()
        {
            return new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
        }

        /// <summary>
        /// Always shows seconds, and adds minutes, hours and days only when that unit or a larger
        /// one is nonzero, each padded to two digits. For example, 5 s gives 05, 75 s gives 01:15,
        /// and 3661 s gives 01:01:01. Fractions of a second are not shown; PaintRuler passes whole
        /// seconds.
        /// </summary>
        private FormattedText FormatTickText(Typeface tf, Brush brushText, TimeSpan? timeTick)
        {
            String strText = "";

            if (timeTick.Value.Days != 0)
            {
                strText += QuickFormatZeros(timeTick.Value.Days.ToString());
                strText += ":";
            }
            if (timeTick.Value.Days != 0 || timeTick.Value.Hours != 0)
            {
                strText += QuickFormatZeros(timeTick.Value.Hours.ToString());
                strText += ":";
            }
            if (timeTick.Value.Days != 0 || timeTick.Value.Hours != 0 || timeTick.Value.Minutes != 0)
            {
                strText += QuickFormatZeros(timeTick.Value.Minutes.ToString());
                strText += ":";
            }
            strText += QuickFormatZeros(timeTick.Value.Seconds.ToString());

            return new FormattedText(strText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, 11.0, brushText);
        }

        /// <summary>
        /// Pads a single character with a leading zero; longer strings, such as a day count of 100,
        /// pass through unchanged.
        /// </summary>
        private String QuickFormatZeros(String Text)
        {
            if (Text.Length == 1)
            {
                Text = "0" + Text;
            }
            return Text;
        }

        #endregion

        #region private fields

        /// <summary>
        /// Pixels from the control's left edge to time zero when not scrolled.
        /// </summary>
        private const double RULER_MARGIN = 9;
        /// <summary>
        /// Height of the grid strip in pixels. ResetLayout also adds it to the ruler width, so with
        /// the 9-pixel margin the full ruler reaches 9 pixels past the end time.
        /// </summary>
        private const double GRID_HEIGHT = 18;
        /// <summary>
        /// Distance from the ruler top used to place tick labels, and reserved in MeasureOverride.
        /// </summary>
        private const double TICK_TEXT_MARGIN = 10;

        private ViewWindow m_ownerWindow;

        private ScrollBar m_scrollBar;

        private FrameworkElement m_storyBoardContainer;
        private Storyboard m_storyBoard;

        /// <summary>
        /// Span of the storyboard's children from CalculateStoryboardTimespan; null until a
        /// storyboard is assigned.
        /// </summary>
        private TimeSpan? m_timeStart = null;
        private TimeSpan? m_timeEnd = null;

        /// <summary>
        /// Read only by SingleSnapDuration.
        /// </summary>
        private int m_nSnapsPerSec;
        /// <summary>
        /// Horizontal scale shared by TimeAtPos, PosAtTime and the tick spacing; set by
        /// ResetLayout.
        /// </summary>
        private double m_dblPelsPerSec;
        /// <summary>
        /// Pixel width of the whole ruler, from time zero to the end plus GRID_HEIGHT. Scrolling is
        /// enabled when it exceeds the control width.
        /// </summary>
        private double m_dblRulerWidth;

        /// <summary>
        /// Label height, measured once in the constructor.
        /// </summary>
        private double m_dblGridTickTextHeight;
        private Brush m_brushBackground;
        private Pen m_penBackground;
        private Brush m_brushGridBackground;
        private Pen m_penGridBackground;
        private Brush m_brushGridBackgroundOutbounds;
        private Pen m_penGridBackgroundOutbounds;
        private Brush m_brushGridBorderLine;
        private Pen m_penGridBorderLine;
        private Brush m_brushGridLine;
        private Pen m_penGridLine;
        private Brush m_brushGridLineOutbounds;
        private Pen m_penGridLineOutbounds;
        private Brush m_brushGridLineThin;
        private Pen m_penGridLineThin;
        private Brush m_brushGridLineThinOutbounds;
        private Pen m_penGridLineThinOutbounds;
        private Brush m_brushGridTickText;
        private Brush m_brushGridTickTextOutbounds;
        private Brush m_brushCurrentTime;
        private Pen m_penCurrentTime;
        private Image m_imgCurrentTime;

        #endregion
    }
    #endregion
}
