/*
 * Displays one glyph bitmap at an adjustable zoom and pan, and lets the user edit its cells with
 * the mouse. The nested Metrics object caches the geometry the view needs: the working area around
 * the glyph, the viewport size in glyph units, and the allowed range for the view's top-left
 * corner. Each of these is recomputed lazily after invalidation, and OnRender validates them
 * before painting. Screen pixels and glyph units are converted through Scale and TopLeft. Mouse
 * input runs a small state machine: left drag paints, middle drag pans, right click flood-fills
 * and the wheel zooms about the control's center. Assigning Glyph moves the event subscriptions to
 * the new model, resets the metrics and recenters the view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using EmbeddedFontEditor.Models;

using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;

namespace EmbeddedFontEditor.Controls
{
    public class GlyphEditor : FrameworkElement
    {
        /// <summary>
        /// Interaction modes. A mode other than Idle is entered only from Idle on a button press
        /// and is left only when the same button is released.
        /// </summary>
        private enum State
        {
            Idle,
            Pan,
            Draw
        }

        /// <summary>
        /// Base type for the payload held in stateData, which is null while Idle.
        /// </summary>
        private class StateData { }

        private class PanStateData : StateData
        {
            /// <summary>
            /// HeldPoint is the glyph-space point that was under the cursor when panning began;
            /// panning keeps that point under the cursor.
            /// </summary>
            public PanStateData(Classes.AbsolutePoint heldPoint)
            {
                HeldPoint = heldPoint;
            }
        
            public Classes.AbsolutePoint HeldPoint { get; }
        }

        private class DrawStateData : StateData
        {
            /// <summary>
            /// The brush is picked once on press, so a whole drag either sets or clears cells,
            /// whatever each crossed cell held before.
            /// </summary>
            public DrawStateData(byte brush)
            {
                Brush = brush;
            }
        
            public byte Brush { get; }
        }

        /// <summary>
        /// Caches three derived data sets, each with a valid flag. Areas depend on the glyph, the
        /// viewport depends on scale and host size, and constraints depend on both. The Invalidate
        /// methods only clear flags; the Validate methods recompute whatever is stale.
        /// </summary>
        private class Metrics
        {
            private readonly FrameworkElement host;

            /// <summary>
            /// Screen pixels per glyph unit, never below 2 once set through Scale.
            /// </summary>
            private float scale = 1;
            /// <summary>
            /// The glyph-space coordinate shown at the control's top-left corner.
            /// </summary>
            private Classes.AbsolutePoint topLeft = new(0, 0);

            private ConstraintsData constraints;
            private bool constraintsValid;

            private AreasData areas;
            private bool areasValid;

            private ViewportData viewport;
            private bool viewportValid;

            private GlyphModel glyph;

            private void ClampScale()
            {
                this.scale = Math.Max(2f, this.scale);
            }

            /// <summary>
            /// Clamps each axis into the constraints rectangle currently held, even if that
            /// rectangle has been invalidated since it was computed.
            /// </summary>
            private void ClampTopLeft()
            {
                this.topLeft = new Classes.AbsolutePoint(Math.Max(constraints.TopLeftConstraints.Left, Math.Min(constraints.TopLeftConstraints.Right, topLeft.X)),
                    Math.Max(constraints.TopLeftConstraints.Top, Math.Min(constraints.TopLeftConstraints.Bottom, topLeft.Y)));
            }

            /// <summary>
            /// Example: an 8x8 glyph gives working area (-4,-4)-(12,12). A 200x100 px control at
            /// scale 10 gives a 20x10 viewport. Then idealCenter = (-6,-1) and slack = (0,6), so X
            /// is fixed at -6 and Y may range from -4 to 2.
            /// </summary>
            private void ValidateConstraints()
            {
                if (this.constraintsValid)
                {
                    return;
                }

                // Constraints read both areas and viewport, so both are brought up to date first.
                this.ValidateAreas();
                this.ValidateViewport();

                if (glyph == null)
                {
                    // With no glyph the rectangle collapses to the origin, so topLeft is clamped
                    // to (0,0).
                    Classes.AbsoluteRect topLeftConstraints = new(0, 0, 0, 0);
                    this.constraints = new ConstraintsData(topLeftConstraints);

                    this.ClampTopLeft();
                }
                else
                {
                    // The top-left position that centers the viewport over the working area.
                    Classes.AbsolutePoint idealCenter = new(areas.WorkingArea.Left + areas.WorkingArea.Width / 2 - viewport.ViewportSize.Width / 2,
                        areas.WorkingArea.Top + areas.WorkingArea.Height / 2 - viewport.ViewportSize.Height / 2);
                    // Slack per axis. It is zero when the viewport is at least as large as the
                    // working area on that axis, which locks that axis to the centered position.
                    Classes.AbsoluteSize topLeftSize = new(Math.Max(0, areas.WorkingArea.Width - viewport.ViewportSize.Width), Math.Max(0, areas.WorkingArea.Height - viewport.ViewportSize.Height));
                    Classes.AbsoluteRect topLeftConstraints = new(idealCenter.X - topLeftSize.Width / 2, idealCenter.Y - topLeftSize.Height / 2,
                        idealCenter.X + topLeftSize.Width / 2, idealCenter.Y + topLeftSize.Height / 2);
                    this.constraints = new ConstraintsData(topLeftConstraints);

                    // Re-clamps the existing topLeft so it satisfies the new limits after a zoom,
                    // resize or glyph change.
                    this.ClampTopLeft();
                }

                this.constraintsValid = true;
            }

            /// <summary>
            /// Viewport size in glyph units is the render size divided by scale; for example, 200
            /// px at scale 10 gives 20 units.
            /// </summary>
            private void ValidateViewport()
            {
                if (viewportValid)
                {
                    return;
                }

                Classes.AbsoluteSize viewportSize = new((float)(host.RenderSize.Width / scale), (float)(host.RenderSize.Height / scale));
                this.viewport = new ViewportData(viewportSize);

                this.viewportValid = true;
            }

            private void ValidateAreas()
            {
                if (areasValid)
                {
                    return;
                }

                if (glyph == null)
                {
                    Classes.AbsoluteRect workingArea = new(0, 0, 0, 0);
                    this.areas = new AreasData(workingArea);
                }
                else
                {
                    // The margin is half the larger glyph dimension, added on every side. For
                    // example, an 8x5 glyph gets margin 4, giving working area (-4,-4)-(12,9).
                    float workingAreaMarginX = (Math.Max(glyph.Width, glyph.Height) * WORKING_AREA_SIZE_MULTIPLIER - Math.Max(glyph.Width, glyph.Height)) / 2;
                    float workingAreaMarginY = workingAreaMarginX;

                    Classes.AbsoluteRect workingArea = new(-workingAreaMarginX, -workingAreaMarginY, glyph.Width + workingAreaMarginX, glyph.Height + workingAreaMarginY);
                    this.areas = new AreasData(workingArea);
                }

                this.areasValid = true;
            }

            /*
             * Public
             */

            public Metrics(FrameworkElement host)
            {
                this.host = host ?? throw new ArgumentNullException(nameof(host));
            }

            /// <summary>
            /// Clears every flag; used when the glyph, its size or the control size changes.
            /// </summary>
            public void Invalidate()
            {
                this.InvalidateConstraints();
                this.InvalidateAreas();
                this.InvalidateViewport();
            }

            public void InvalidateConstraints()
            {
                this.constraintsValid = false;
            }

            public void InvalidateAreas()
            {
                this.areasValid = false;
                this.InvalidateViewport();
            }

            public void InvalidateViewport()
            {
                this.viewportValid = false;
            }

            /// <summary>
            /// Recomputes stale data in dependency order. ValidateConstraints also validates areas
            /// and viewport itself.
            /// </summary>
            public void Validate()
            {
                if (!areasValid)
                {
                    this.ValidateAreas();
                }

                if (!viewportValid)
                {
                    this.ValidateViewport();
                }

                if (!constraintsValid)
                {
                    this.ValidateConstraints();
                }
            }

            /// <summary>
            /// Moves topLeft to the middle of the allowed range, which is idealCenter. This
            /// requires the constraints to be computed, which is why ZeroView validates first.
            /// </summary>
            internal void Center()
            {
                this.topLeft = constraints.TopLeftConstraints.Center;
            }

            /*
             * Public accessors
             */

            public float Scale
            {
                get => scale;
                // Clamps the scale and invalidates the viewport and constraints; topLeft is not
                // re-clamped until the next Validate.
                set => SetScale(value);
            }

            public Classes.AbsolutePoint TopLeft
            {
                get => topLeft;
                // Clamping happens immediately against the held constraints. If those are stale,
                // the next Validate clamps again.
                set
                {
                    this.topLeft = value;
                    this.ClampTopLeft();
                }
            }

            public GlyphModel Glyph
            {
                get => glyph;
                // A new glyph changes the working area, so every cached set is invalidated.
                set
                {
                    this.glyph = value;
                    this.Invalidate();
                }
            }

            public ConstraintsData Constraints => this.constraints;
            public ViewportData Viewport => this.viewport;
            public AreasData Areas => this.areas;

            public bool Valid => this.constraintsValid && this.areasValid && this.viewportValid;

            /*
             * Metric data structures
             */

            public class ConstraintsData
            {
                public ConstraintsData(Classes.AbsoluteRect topLeftConstraints)
                {
                    this.TopLeftConstraints = topLeftConstraints;
                }

                public Classes.AbsoluteRect TopLeftConstraints { get; }
            }

            public class AreasData
            {
                public AreasData(Classes.AbsoluteRect workingArea)
                {
                    this.WorkingArea = workingArea;
                }

                public Classes.AbsoluteRect WorkingArea { get; }
            }

            public class ViewportData
            {
                public ViewportData(Classes.AbsoluteSize viewportSize)
                {
                    this.ViewportSize = viewportSize;
                }

                public Classes.AbsoluteSize ViewportSize { get; }
            }

            private void SetScale(float newScale)
            {
                this.scale = newScale;
                this.ClampScale();
                this.InvalidateViewport();
                this.InvalidateConstraints();
            }
        }

        /// <summary>
        /// The working-area side, taken as a multiple of the glyph's larger dimension.
        /// </summary>
        private const float WORKING_AREA_SIZE_MULTIPLIER = 2;

        /// <summary>
        /// Local copy of the dependency property, kept in sync by OnPropertyChanged. It is needed
        /// so that handlers can be detached from the previous model.
        /// </summary>
        private GlyphModel glyph;

        private readonly Metrics metrics;

        /// <summary>
        /// The last glyph cell the cursor was over. It keeps its old value while the cursor is
        /// outside the glyph.
        /// </summary>
        private int mouseX;
        private int mouseY;

        public GlyphModel Glyph
        {
            get => (GlyphModel)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register("Glyph", typeof(GlyphModel), typeof(GlyphEditor), new PropertyMetadata(null));

        /// <summary>
        /// Divides by scale, then adds TopLeft. For example, at scale 10 with TopLeft (-6,-1),
        /// screen point (35,20) maps to (-2.5,1). AbsoluteToScreen is the exact inverse.
        /// </summary>
        private Classes.AbsolutePoint ScreenToAbsolute(Classes.ScreenPoint point)
        {
            return new Classes.AbsolutePoint(point.X / metrics.Scale + metrics.TopLeft.X,
                point.Y / metrics.Scale + metrics.TopLeft.Y);
        }

        private Classes.ScreenPoint AbsoluteToScreen(Classes.AbsolutePoint point)
        {
            return new Classes.ScreenPoint((point.X - metrics.TopLeft.X) * metrics.Scale,
                (point.Y - metrics.TopLeft.Y) * metrics.Scale);
        }

        private Classes.AbsoluteRect ScreenToAbsolute(Classes.ScreenRect rect)
        {
            return new Classes.AbsoluteRect(rect.Left / metrics.Scale + metrics.TopLeft.X,
                rect.Top / metrics.Scale + metrics.TopLeft.Y,
                rect.Right / metrics.Scale + metrics.TopLeft.X,
                rect.Bottom / metrics.Scale + metrics.TopLeft.Y);
        }

        private Classes.ScreenRect AbsoluteToScreen(Classes.AbsoluteRect rect)
        {
            return new Classes.ScreenRect(
                (rect.Left - metrics.TopLeft.X) * metrics.Scale, (rect.Top - metrics.TopLeft.Y) * metrics.Scale,
                (rect.Right - metrics.TopLeft.X) * metrics.Scale, (rect.Bottom - metrics.TopLeft.Y) * metrics.Scale);
        }

        private void PaintBackground(DrawingContext drawingContext)
        {
            Brush brush = new SolidColorBrush(Color.FromRgb(220, 220, 220));
            drawingContext.DrawRectangle(brush, null, new WinRect(0, 0, RenderSize.Width, RenderSize.Height));
        }

        private void PaintGlyph(DrawingContext drawingContext)
        {
            // The glyph's own cells are filled white so they stand out from the grey working-area
            // background.
            Classes.ScreenRect bounds = AbsoluteToScreen(new Classes.AbsoluteRect(0, 0, glyph.Width, glyph.Height));

            Brush workingBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            drawingContext.DrawRectangle(workingBrush, null, bounds.ToRect());

            // Limits drawing to the visible cells, clamped to the glyph. For example, with
            // TopLeft.X = -6, a viewport 20 wide and a glyph 8 wide, columns 0 through min(7,14) =
            // 7 are drawn.
            int viewportTop = Math.Max(0, (int)Math.Floor(metrics.TopLeft.Y));
            int viewportBottom = Math.Min((int)glyph.Height - 1, (int)Math.Floor(metrics.TopLeft.Y + metrics.Viewport.ViewportSize.Height));
            int viewportLeft = Math.Max(0, (int)Math.Floor(metrics.TopLeft.X));
            int viewportRight = Math.Min((int)glyph.Width - 1, (int)Math.Floor(metrics.TopLeft.X + metrics.Viewport.ViewportSize.Width));

            for (int y = viewportTop; y <= viewportBottom; y++)
            {
                for (int x = viewportLeft; x <= viewportRight; x++)
                {
                    // Only cells holding 1 are drawn black; all other values stay white.
                    if (glyph.Data[x, y] != 1)
                    {
                        continue;
                    }

                    Classes.ScreenRect pixelBounds = AbsoluteToScreen(new Classes.AbsoluteRect(x, y, x + 1, y + 1));

                    Brush brush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    drawingContext.DrawRectangle(brush, null, pixelBounds.ToRect());
                }
            }

            // The grid is drawn only when a cell is more than 4 screen pixels wide. The +1 in the
            // loop bounds draws the closing edge after the last visible cell.
            if (metrics.Scale > 4)
            {
                Brush gridBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
                Pen gridPen = new(gridBrush, 1);

                for (int x = viewportLeft; x <= viewportRight + 1; x++)
                {
                    Classes.ScreenPoint lineStart = AbsoluteToScreen(new Classes.AbsolutePoint(x, 0));
                    Classes.ScreenPoint lineEnd = AbsoluteToScreen(new Classes.AbsolutePoint(x, glyph.Height));
                    drawingContext.DrawLine(gridPen, lineStart.ToPoint(), lineEnd.ToPoint());
                }

                for (int y = viewportTop; y <= viewportBottom + 1; y++)
                {
                    Classes.ScreenPoint lineStart = AbsoluteToScreen(new Classes.AbsolutePoint(0, y));
                    Classes.ScreenPoint lineEnd = AbsoluteToScreen(new Classes.AbsolutePoint(glyph.Width, y));
                    drawingContext.DrawLine(gridPen, lineStart.ToPoint(), lineEnd.ToPoint());
                }
            }
        }

        /// <summary>
        /// Draws a vertical line at Delta - OffsetX across the glyph height. It also draws a cross
        /// with arms 2 units long, centered on (-OffsetX, -OffsetY), all in glyph units.
        /// </summary>
        private void PaintOverlays(DrawingContext drawingContext)
        {
            // Draw delta line
            Pen deltaPointPen = new(new SolidColorBrush(Color.FromRgb(45, 176, 255)), 1);

            Classes.ScreenPoint lineStart = AbsoluteToScreen(new Classes.AbsolutePoint(glyph.Delta - glyph.OffsetX, 0));
            Classes.ScreenPoint lineEnd = AbsoluteToScreen(new Classes.AbsolutePoint(glyph.Delta - glyph.OffsetX, glyph.Height));
            drawingContext.DrawLine(deltaPointPen, lineStart.ToPoint(), lineEnd.ToPoint());

            // Draw offset
            Pen offsetPen = new(new SolidColorBrush(Color.FromRgb(255, 72, 104)), 1);

            Classes.AbsolutePoint offset = new(-glyph.OffsetX, -glyph.OffsetY);

            lineStart = AbsoluteToScreen(new Classes.AbsolutePoint(offset.X, offset.Y - 2));
            lineEnd = AbsoluteToScreen(new Classes.AbsolutePoint(offset.X, offset.Y + 2));
            drawingContext.DrawLine(offsetPen, lineStart.ToPoint(), lineEnd.ToPoint());
            lineStart = AbsoluteToScreen(new Classes.AbsolutePoint(offset.X - 2, offset.Y));
            lineEnd = AbsoluteToScreen(new Classes.AbsolutePoint(offset.X + 2, offset.Y));
            drawingContext.DrawLine(offsetPen, lineStart.ToPoint(), lineEnd.ToPoint());
        }

        private void PaintGlyphNotUsed(DrawingContext drawingContext)
        {
            FormattedText formattedText = new("Glyph not used", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Calibri"), 24, new SolidColorBrush(Color.FromRgb(255, 64, 64)));
            // Centers the message in the control using the measured text size.
            WinPoint drawPoint = new(RenderSize.Width / 2 - formattedText.Width / 2, RenderSize.Height / 2 - formattedText.Height / 2);

            drawingContext.DrawText(formattedText, drawPoint);
        }

        private void PaintMouseCoords(DrawingContext drawingContext)
        {
            // Shows the cell from mouseX/mouseY in a white box at the bottom-left corner, padded
            // by margin on every side.
            FormattedText formattedText = new(string.Format("Mouse: {0}, {1}", mouseX, mouseY), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Calibri"), 12, Brushes.Black);

            int margin = 4;

            WinRect backgroundRect = new(0, RenderSize.Height - (formattedText.Height + 2 * margin), formattedText.Width + 2 * margin, formattedText.Height + 2 * margin);

            // Draw background
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromRgb(255, 255, 255)), null, backgroundRect);

            // Draw text
            drawingContext.DrawText(formattedText, new WinPoint(margin, RenderSize.Height - (formattedText.Height + margin)));
        }

        /// <summary>
        /// Validation comes first so that Center reads current constraints. With no glyph, Validate
        /// has already clamped topLeft to the origin.
        /// </summary>
        private void ZeroView()
        {
            metrics.Validate();

            if (glyph == null)
            {
                return;
            }

            metrics.Center();
            this.InvalidateVisual();
        }

        /// <summary>
        /// A content change only needs a repaint, while a size change also invalidates the cached
        /// geometry.
        /// </summary>
        private void HandleGlyphChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        private void HandleGlyphSizeChanged(object sender, EventArgs e)
        {
            metrics.Invalidate();
            this.InvalidateVisual();
        }

        private State state = State.Idle;
        private StateData stateData;

        /// <summary>
        /// Inverts the 4-connected region that shares the clicked cell's value. A 1 region becomes
        /// 0. Any other starting value makes the cell 1 and spreads only into neighbouring 0 cells.
        /// </summary>
        private void FloodFill(int x, int y)
        {
            // Clicks in the margin outside the bitmap do nothing. The bounds come from the array
            // dimensions.
            if (x < 0 || x >= glyph.Data.GetLength(0) || y < 0 || y >= glyph.Data.GetLength(1))
            {
                return;
            }

            byte replacedColor;
            byte targetColor;

            if (glyph.Data[x, y] == 1)
            {
                replacedColor = 1;
                targetColor = 0;
            }
            else
            {
                replacedColor = 0;
                targetColor = 1;
            }

            Stack<Classes.IntPoint> toVisit = new();
            toVisit.Push(new Classes.IntPoint(x, y));

            while (toVisit.Count > 0)
            {
                Classes.IntPoint point = toVisit.Pop();
                // Each cell is recolored when popped. Because the target value never equals the
                // replaced value, recolored cells are never pushed again, so the loop ends. A cell
                // pushed twice is simply written twice.
                glyph.Data[point.X, point.Y] = targetColor;

                if (point.X - 1 >= 0 && glyph.Data[point.X - 1, point.Y] == replacedColor)
                {
                    toVisit.Push(new Classes.IntPoint(point.X - 1, point.Y));
                }

                if (point.X + 1 < glyph.Data.GetLength(0) && glyph.Data[point.X + 1, point.Y] == replacedColor)
                {
                    toVisit.Push(new Classes.IntPoint(point.X + 1, point.Y));
                }

                if (point.Y - 1 >= 0 && glyph.Data[point.X, point.Y - 1] == replacedColor)
                {
                    toVisit.Push(new Classes.IntPoint(point.X, point.Y - 1));
                }

                if (point.Y + 1 < glyph.Data.GetLength(1) && glyph.Data[point.X, point.Y + 1] == replacedColor)
                {
                    toVisit.Push(new Classes.IntPoint(point.X, point.Y + 1));
                }
            }

            // Listeners are notified once after the whole fill rather than once per cell.
            glyph.NotifyChanged();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The paint methods read Viewport and TopLeft, so the metrics must be current. This is
            // also where a stale topLeft gets re-clamped.
            metrics.Validate();

            // Limit to render constraints
            drawingContext.PushClip(new RectangleGeometry(new WinRect(0, 0, RenderSize.Width, RenderSize.Height)));

            this.PaintBackground(drawingContext);

            if (glyph != null)
            {
                if (glyph.Used)
                {
                    this.PaintGlyph(drawingContext);
                    this.PaintOverlays(drawingContext);
                }
                else
                {
                    this.PaintGlyphNotUsed(drawingContext);
                }

                this.PaintMouseCoords(drawingContext);
            }

            // Removes the clip pushed above; PushClip and Pop must stay balanced.
            drawingContext.Pop();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (glyph == null)
            {
                return;
            }

            // A left press inside the glyph flips that cell and starts a drag that writes the same
            // value. Mouse capture keeps move and up events arriving while the cursor is outside.
            // Presses outside the glyph leave the state Idle.
            if (state is State.Idle && e.ChangedButton == MouseButton.Left)
            {
                Classes.AbsolutePoint absolutePoint = this.ScreenToAbsolute(new Classes.ScreenPoint((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y));
                int x = (int)Math.Floor(absolutePoint.X);
                int y = (int)Math.Floor(absolutePoint.Y);

                if (x >= 0 && y >= 0 && x < glyph.Width && y < glyph.Height)
                {
                    // Any nonzero cell becomes 0, and a zero cell becomes 1.
                    byte brush = glyph.Data[x, y] == 0 ? (byte)1 : (byte)0;
                    glyph.Data[x, y] = brush;
                    glyph.NotifyChanged();

                    state = State.Draw;
                    stateData = new DrawStateData(brush);
                    this.CaptureMouse();
                }

                this.InvalidateVisual();
            }
            else if (state is State.Idle && e.ChangedButton == MouseButton.Middle)
            {
                // Stores the glyph point under the cursor; OnMouseMove keeps that point under the
                // cursor.
                Classes.AbsolutePoint cursor = this.ScreenToAbsolute(new Classes.ScreenPoint((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y));

                state = State.Pan;
                stateData = new PanStateData(cursor);
                this.CaptureMouse();
            }
            else if (state is State.Idle && e.ChangedButton == MouseButton.Right)
            {
                // A right press does not change the state; FloodFill rejects points outside the
                // bitmap.
                Classes.AbsolutePoint point = this.ScreenToAbsolute(new Classes.ScreenPoint((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y));

                this.FloodFill((int)Math.Floor(point.X), (int)Math.Floor(point.Y));
            }
        }

        /// <summary>
        /// Only the release of the button that started a mode ends it; other releases are ignored.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (state is State.Draw && e.ChangedButton == MouseButton.Left)
            {
                state = State.Idle;
                stateData = null;
                this.ReleaseMouseCapture();
            }
            else if (state is State.Pan && e.ChangedButton == MouseButton.Middle)
            {
                state = State.Idle;
                stateData = null;
                this.ReleaseMouseCapture();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (glyph != null)
            {
                Classes.AbsolutePoint absolutePoint = this.ScreenToAbsolute(new Classes.ScreenPoint((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y));
                int x = (int)Math.Floor(absolutePoint.X);
                int y = (int)Math.Floor(absolutePoint.Y);

                // Repaints only when the cursor enters a different cell inside the glyph, so small
                // moves within one cell cost nothing.
                if (x >= 0 && x < glyph.Width && y >= 0 && y < glyph.Height)
                {
                    if (x != mouseX || y != mouseY)
                    {
                        this.mouseX = x;
                        this.mouseY = y;
                        this.InvalidateVisual();
                    }
                }
            }

            if (state is State.Draw)
            {
                // Writes the brush chosen on press into the cell under each move event.
                Classes.AbsolutePoint absolutePoint = this.ScreenToAbsolute(new Classes.ScreenPoint((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y));
                int x = (int)Math.Floor(absolutePoint.X);
                int y = (int)Math.Floor(absolutePoint.Y);

                if (x >= 0 && y >= 0 && x < glyph.Width && y < glyph.Height)
                {
                    glyph.Data[x, y] = ((DrawStateData)stateData).Brush;
                    glyph.NotifyChanged();
                    this.InvalidateVisual();
                }
            }
            else if (state is State.Pan)
            {
                Classes.ScreenPoint cursor = new((float)e.GetPosition(this).X, (float)e.GetPosition(this).Y);
                Classes.AbsolutePoint heldPoint = ((PanStateData)stateData).HeldPoint;

                // Solves heldPoint = cursor / Scale + TopLeft for TopLeft. The TopLeft setter
                // clamps the result, so panning stops at the working-area edges.
                this.metrics.TopLeft = new Classes.AbsolutePoint(heldPoint.X - cursor.X / metrics.Scale, heldPoint.Y - cursor.Y / metrics.Scale);
                this.InvalidateVisual();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Zooms only while Idle, scaling by 1.1 per 120-unit notch in and 0.9 per notch out.
            // For example, Delta 240 multiplies the scale by 1.21. One notch in followed by one
            // out leaves the scale at 0.99 times its start.
            if (state is State.Idle)
            {
                // Captured before the scale changes so this glyph point can be kept at the
                // control's center.
                Classes.AbsolutePoint centerAbsolute = this.ScreenToAbsolute(new Classes.ScreenPoint((float)(RenderSize.Width / 2), (float)(RenderSize.Height / 2)));
                const float zoomInRate = 1.1f;
                const float zoomOutRate = 0.9f;

                if (e.Delta > 0)
                {
                    this.metrics.Scale = (float)(metrics.Scale * Math.Pow(zoomInRate, e.Delta / 120f));
                }
                else
                {
                    this.metrics.Scale = (float)(metrics.Scale * Math.Pow(zoomOutRate, -e.Delta / 120f));
                }

                // Places the captured point back at the center at the new scale. This clamps
                // against the pre-zoom constraints; OnRender's Validate clamps again with the new
                // ones.
                this.metrics.TopLeft = new Classes.AbsolutePoint(centerAbsolute.X - (float)(RenderSize.Width / 2) / metrics.Scale, centerAbsolute.Y - (float)(RenderSize.Height / 2) / metrics.Scale);

                this.InvalidateVisual();
            }
        }
    
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Handlers are detached from the old model before it is replaced, so stale models no
            // longer trigger repaints of this control.
            if (e.Property.Name == "Glyph")
            {
                if (glyph != null)
                {
                    glyph.SizeChanged -= this.HandleGlyphSizeChanged;
                    glyph.Changed -= this.HandleGlyphChanged;
                }

                glyph = (GlyphModel)e.NewValue;
                metrics.Glyph = glyph;

                if (glyph != null)
                {
                    glyph.SizeChanged += this.HandleGlyphSizeChanged;
                    glyph.Changed += this.HandleGlyphChanged;
                }
                // Every newly assigned glyph starts centered in the view.
                this.ZeroView();
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A new render size changes the viewport in glyph units, and the constraints with it.
            metrics.Invalidate();
            this.InvalidateVisual();
        }

        public GlyphEditor()
        {
            // Metrics reads RenderSize from this control, so it is created with the control as its
            // host.
            this.metrics = new Metrics(this);
        }
    }
}
