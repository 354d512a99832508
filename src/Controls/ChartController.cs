using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RtmsApp.Controls
{
    /// <summary>
    /// The chart controller. Responds to requests to draw coordinates and plots
    /// </summary>
    internal class ChartController
    {
        /// <summary>
        /// The maximum line length. If this is exceeded, path lines will be assumed to be
        /// un-intentional connections between different sets of coordinates, and the chart
        /// controller will limit it's Min/Max calculations on the coordinate plot accordingly
        /// </summary>
        private static double m_MaxLineLength = 9999999999.0;

        /// <summary>
        /// The canvas on which the geometry will be rendered
        /// </summary>
        private Canvas m_Canvas;

        /// <summary>
        /// The paths
        /// </summary>
        private readonly List<Path> m_Paths = new List<Path>();

        /// <summary>
        /// The labels
        /// </summary>
        private readonly List<TextBox> m_Labels = new List<TextBox>();

        /// <summary>
        /// The symbols
        /// </summary>
        public List<ChartDataSymbol> m_Symbols = new List<ChartDataSymbol>();

        /// <summary>
        /// The grid color
        /// </summary>
        private Brush m_GridColor;

        /// <summary>
        /// The grid thickness
        /// </summary>
        private int m_GridThickness;

        /// <summary>
        /// The markers color
        /// </summary>
        private Brush m_MarkersColor;

        /// <summary>
        /// The markers text color
        /// </summary>
        private Brush m_MarkersTextColor;

        /// <summary>
        /// The markers thickness
        /// </summary>
        private int m_MarkersThickness;

        /// <summary>
        /// The chart background color
        /// </summary>
        private Brush m_ChartBackgroundColor;

        /// <summary>
        /// The drawing thickness
        /// </summary>
        private int m_DrawingThickness;

        /// <summary>
        /// The border thickness
        /// </summary>
        private int m_BorderThickness;

        /// <summary>
        /// The default minimum x
        /// </summary>
        private double m_DefaultMinX;

        /// <summary>
        /// The default minimum y
        /// </summary>
        private double m_DefaultMinY;

        /// <summary>
        /// The default maximum x
        /// </summary>
        private double m_DefaultMaxX;

        /// <summary>
        /// The default maximum y
        /// </summary>
        private double m_DefaultMaxY;

        /// <summary>
        /// The marker text width
        /// </summary>
        private int m_MarkerTextWidth = 40;

        /// <summary>
        /// The marker text height
        /// </summary>
        private int m_MarkerTextHeight = 20;

        /// <summary>
        /// The width
        /// </summary>
        private int m_Width;

        /// <summary>
        /// The height
        /// </summary>
        private int m_Height;

        /// <summary>
        /// The minimum x
        /// </summary>
        private double m_MinX;

        /// <summary>
        /// The minimum y
        /// </summary>
        private double m_MinY;

        /// <summary>
        /// The maximum x
        /// </summary>
        private double m_MaxX;

        /// <summary>
        /// The maximum y
        /// </summary>
        private double m_MaxY;

        /// <summary>
        /// The edge space
        /// </summary>
        private double m_EdgeSpace;

        /// <summary>
        /// The canvas center x
        /// </summary>
        private double m_CanvasCenterX;

        /// <summary>
        /// The canvas center y
        /// </summary>
        private double m_CanvasCenterY;

        /// <summary>
        /// The offset x
        /// </summary>
        private double m_OffsetX;

        /// <summary>
        /// The offset y
        /// </summary>
        private double m_OffsetY;

        /// <summary>
        /// The scale x
        /// </summary>
        private double m_ScaleX;

        /// <summary>
        /// The scale y
        /// </summary>
        private double m_ScaleY;

        /// <summary>
        /// The maximum length
        /// </summary>
        private double m_MaxLength;

        /// <summary>
        /// if plot is polar
        /// </summary>
        private bool m_bPolar;

        /// <summary>
        /// The y axis label
        /// </summary>
        private string m_YAxisLabel;

        /// <summary>
        /// The x axis label
        /// </summary>
        private string m_XAxisLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartController"/> class.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="Data">The data.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="min_x">The minimum x.</param>
        /// <param name="min_y">The minimum y.</param>
        /// <param name="max_x">The maximum x.</param>
        /// <param name="max_y">The maximum y.</param>
        /// <param name="edge_space">The edge space.</param>
        /// <param name="background">The background.</param>
        /// <param name="grid_color">Color of the grid.</param>
        /// <param name="grid_thickness">The grid thickness.</param>
        /// <param name="markers_color">Color of the markers.</param>
        /// <param name="markers_thickness">The markers thickness.</param>
        /// <param name="drawing_thickness">The drawing thickness.</param>
        /// <param name="YAxisLabel">y axis label</param>
        /// <param name="XAxisLabel">x axis label</param>
        public ChartController(Canvas canvas, ChartData Data, bool bPolar, int width, int height, double min_x, double min_y, double max_x, double max_y, double edge_space, Brush background,
            Brush grid_color, int grid_thickness, Brush markers_color, int markers_thickness, int drawing_thickness, string YAxisLabel, string XAxisLabel)
        {
            //connect to canvas
            m_Canvas = canvas;

            // Every style value is stored before any drawing, because Draw below reads them while
            // building paths, markers and labels.
            m_GridColor = grid_color;
            m_GridThickness = grid_thickness;
            m_MarkersColor = markers_color;
            m_MarkersThickness = markers_thickness;
            m_ChartBackgroundColor = background;
            // The canvas is always gray, whatever the background argument is; the axis background
            // rectangles reuse this brush so they blend with the area outside the plot.
            m_Canvas.Background = Brushes.Gray;
            m_MarkersTextColor = Brushes.White;

            m_BorderThickness = 2;

            m_DrawingThickness = drawing_thickness;

            m_Width = width;
            m_Height = height;

            m_DefaultMinX = min_x;
            m_DefaultMinY = min_y;
            m_DefaultMaxX = max_x;
            m_DefaultMaxY = max_y;

            // Live bounds start at the defaults so the constructor's first Draw has a range even
            // before any geometry widens it.
            m_MinX = min_x;
            m_MinY = min_y;
            m_MaxX = max_x;
            m_MaxY = max_y;

            m_EdgeSpace = edge_space;

            m_bPolar = bPolar;

            m_YAxisLabel = YAxisLabel;
            m_XAxisLabel = XAxisLabel;

            // Whatever the canvas held before is removed, so this controller owns every child it
            // shows from here on.
            m_Canvas.Children.Clear();

            Draw(Data);
        }

        /// <summary>
        /// Draws the specified DATA.
        /// </summary>
        /// <param name="Data">The data.</param>
        public void Draw(ChartData Data)
        {
            //clear
            Clear();

            //draw geometry
            if (Data != null)
            {
                //add path items
                foreach (var item in Data.Items)
                {
                    //check the min/max of each path for reference later
                    if (item.Geometry != null)
                    {
                        // Bounds are widened from the untransformed geometry, before the Y flip,
                        // so the values stay in data units with y pointing up.
                        UpdateMinMaxFromGeometry(item.Geometry);

                        // The geometry is cloned, so the flip and offset transforms added later
                        // change only the copy and never the caller's item.
                        Path path = new Path()
                        {
                            Data = item.Geometry.Clone(),
                            Stroke = item.StrokeColor,
                            Fill = item.FillColor,
                            StrokeThickness = (item.StrokeThickness > 0) ? item.StrokeThickness : m_DrawingThickness
                        };

                        // WPF y grows downward; the flip makes positive data y rise on screen. It
                        // is the first transform on the geometry, so it applies after any
                        // transform the item already had.
                        AddYFlipTransform(path.Data);
                        m_Paths.Add(path);
                    }
                }

                //add symbols that are visible
                foreach (var item in Data.Symbols)
                {
                    // Hidden symbols still widen the bounds below; only collapsed symbols are left
                    // out of the scaling.
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        GeometryGroup gg = new GeometryGroup();
                        LineGeometry lg = new LineGeometry()
                        {
                            StartPoint = item.StartPoint,
                            EndPoint = item.SymbolLocationPoint
                        };
                        gg.Children.Add(lg);

                        // The stem from StartPoint to SymbolLocationPoint counts toward the
                        // bounds, even when both points are equal and no line is drawn.
                        UpdateMinMaxFromGeometry(gg);

                        // A stem is drawn only when it has length and the symbol is fully visible.
                        if ((lg.StartPoint != lg.EndPoint) && (item.Visibility == Visibility.Visible))
                        {
                            Path path = new Path()
                            {
                                Data = gg,
                                Stroke = item.StrokeColor,
                                Fill = item.FillColor,
                                StrokeThickness = (item.LineStrokeThickness > 0) ? item.LineStrokeThickness : m_DrawingThickness
                            };

                            AddYFlipTransform(path.Data);
                            m_Paths.Add(path);
                        }
                    }
                }

                //add symbols
                m_Symbols = Data.Symbols ?? new List<ChartDataSymbol>();
            }

            //draw
            Draw();
        }

        /// <summary>
        /// Draws this instance
        /// </summary>
        public void Draw()
        {
            // Scale, offset and canvas center must be set first, because the grids, markers and
            // labels below convert data values to pixels with them.
            if (m_bPolar)
            {
                // Polar mode centers the origin in the plot area. The x/y mode pins the data
                // origin to the lower-left corner of the plot area.
                RefreshToAutozoomPolar();
            }
            else
            {
                RefreshToAutozoom();
            }

            //add polar grids
            if (m_bPolar)
            {
                // The polar grid is inserted at index 0, and the background is then inserted at
                // index 0 in front of it, so the background paints first and the grid lies on top
                // of it.
                AddPolarGrids();
            }

            //add background
            AddChartBackground();

            //add markers
            AddMarkers();

            //draw paths to canvas
            DrawPaths();

            //draw symbols to canvas
            DrawSymbols();

            //draw axis background
            DrawAxisBackground();

            //draw labels
            DrawLabels();
        }

        /// <summary>
        /// Draws the paths to canvas.
        /// </summary>
        public void DrawPaths()
        {
            //show items
            foreach (var item in m_Paths)
            {
                //need to force to canvas
                AddDefaultOffset(item.Data);

                // Each path is placed at the canvas center. The offset and scale from
                // AddDefaultOffset carry the geometry from data units to pixels relative to that
                // point.
                Canvas.SetLeft(item, m_CanvasCenterX);
                Canvas.SetTop(item, m_CanvasCenterY);
                m_Canvas.Children.Add(item);
            }
        }

        /// <summary>
        /// Draws the symbols.
        /// </summary>
        public void DrawSymbols()
        {
            //show items
            foreach (var item in m_Symbols)
            {
                // Hidden symbols keep their share of the scaling but are not drawn.
                if (item.Visibility == Visibility.Visible)
                {
                    // Draw a symbol at the Symbol Location
                    AddSymbolToCanvas(item, item.SymbolLocationPoint);

                    // If we are drawing a symbol at both ends of the line and the Start and
                    // end points are not the same then draw a symbol at the line start point also.
                    if (item.IsSymbolOnBothEnds && !(item.StartPoint.Equals(item.SymbolLocationPoint)))
                    {
                        // Draw a symbol at the Symbol Location
                        AddSymbolToCanvas(item, item.StartPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the labels.
        /// </summary>
        private void DrawLabels()
        {
            //draw labels
            foreach (var item in m_Labels)
            {
                // Labels are added last so they sit above the paths and above the axis background
                // strips.
                m_Canvas.Children.Add(item);
            }
        }

        /// <summary>
        /// Adds a symbol to the canvas.
        /// </summary>
        /// <param name="Symbol">The symbols.</param>
        /// <param name="DataCoordsSymbolPoint">Location of the symbol.</param>
        private void AddSymbolToCanvas(ChartDataSymbol Symbol, Point DataCoordsSymbolPoint)
        {
            // CreateSymbol already returns pixel coordinates, so unlike data paths this path is
            // placed at 0,0 and gets no offset or scale transform.
            GeometryGroup symbol = CreateSymbol(Symbol, DataCoordsSymbolPoint);

            //create the path
            Path path = new Path()
            {
                Data = symbol,
                Stroke = Symbol.StrokeColor,
                Fill = Symbol.FillColor,
                StrokeThickness = (Symbol.SymbolStrokeThickness > 0) ? Symbol.SymbolStrokeThickness : m_DrawingThickness
            };

            //canvas setup
            Canvas.SetLeft(path, 0);
            // Marker size stays in pixels and does not change with zoom.
            Canvas.SetTop(path, 0);

            m_Canvas.Children.Add(path);
        }

        /// <summary>
        /// Adds the chart background.
        /// </summary>
        private void AddChartBackground()
        {
            // The rectangle is built in flipped y, from -MaxY, so that after the flip it covers
            // MinY..MaxY.
            RectangleGeometry rect = new RectangleGeometry(new Rect(m_MinX, -m_MaxY, (m_MaxX - m_MinX), (m_MaxY - m_MinY)));

            //create the path
            Path backpath = new Path()
            {
                Fill = m_ChartBackgroundColor,
                Stroke = m_ChartBackgroundColor,
                StrokeThickness = 0,
                Data = rect,
            };

            //Flip.
            AddYFlipTransform(rect);

            // The background goes in at index 0 so it paints beneath the grid and every data path.
            m_Paths.Insert(0, backpath);
        }

        /// <summary>
        /// Draws the axis background. Since the chart font is larger than the marker font, the chart background would be drawn over the axis
        /// font, or the axis font would need to be set smaller. This is a kluge to draw a background over the axis area
        /// </summary>
        private void DrawAxisBackground()
        {
            // Both strip sizes match the space the autozoom methods leave free for tick labels and
            // axis titles.
            int yAxisLabelWidth = GetYAxisLabelWidth();
            int xAxisLabelHeight = GetXAxisLabelHeight();

            // The left strip covers the y tick labels and the rotated y title across the full
            // height.
            RectangleGeometry rectLeft = new RectangleGeometry(new Rect(0, 0, (m_MarkerTextWidth + yAxisLabelWidth), (m_Height)));
            // The bottom strip covers the x tick labels and the x title. It hides any data or grid
            // lines that spill out of the plot area.
            RectangleGeometry rectBottom = new RectangleGeometry(new Rect(0, m_Height - m_MarkerTextHeight - xAxisLabelHeight, m_Width, (m_MarkerTextHeight + xAxisLabelHeight)));

            //create the path
            Path backpathLeft = new Path()
            {
                Fill = m_Canvas.Background,
                Stroke = m_Canvas.Background,
                StrokeThickness = 0,
                Data = rectLeft
            };

            // The strips are added after paths and symbols, so they paint over them; the labels
            // come after the strips.
            Canvas.SetLeft(backpathLeft, 0);
            Canvas.SetTop(backpathLeft, 0);
            m_Canvas.Children.Add(backpathLeft);

            //create the path
            Path backpathBottom = new Path()
            {
                Fill = m_Canvas.Background,
                Stroke = m_Canvas.Background,
                StrokeThickness = 0,
                Data = rectBottom
            };

            Canvas.SetLeft(backpathBottom, 0);
            Canvas.SetTop(backpathBottom, 0);
            m_Canvas.Children.Add(backpathBottom);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        private void Clear()
        {
            // Reset restores the defaults, but the bounds are then set to zero so that only the
            // data in the next Draw decides the range.
            Reset();

            //reset default
            m_MinX = 0;
            // Since 0 is the starting value, the origin always lies inside the computed range.
            m_MinY = 0;
            m_MaxX = 0;
            m_MaxY = 0;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        private void Reset()
        {
            // The canvas, paths and labels are all rebuilt on each Draw, so nothing from the
            // previous frame survives.
            m_Canvas.Children.Clear();
            m_Paths.Clear();
            m_Labels.Clear();

            // These are the fallback bounds; Clear overrides them straight away.
            m_MinX = m_DefaultMinX;
            m_MinY = m_DefaultMinY;
            m_MaxX = m_DefaultMaxX;
            m_MaxY = m_DefaultMaxY;
        }

        /// <summary>
        /// Draws the polar grid: concentric circles at tick spacing and rays every 15 degrees, all
        /// in data units centered on the origin.
        /// </summary>
        private void AddPolarGrids()
        {
            // Before the flip, the ray at angle 0 points to +y, which is up on screen after the
            // flip.
            GeometryGroup mapGeometry = new GeometryGroup();

            (double xFirstTick, double xInterval) = CalcLogicalAxisInfo(0, m_MaxX, m_MarkerTextWidth / m_ScaleX);

            (double yFirstTick, double yInterval) = CalcLogicalAxisInfo(-m_MaxY, m_MaxY-m_MinY, m_MarkerTextHeight / m_ScaleY);

            // use the smaller of the two regular intervals for the circles.
            double start = xFirstTick;
            double interval = xInterval;

            // The smaller valid interval is used so both axes stay readable. Example: x interval 5
            // and y interval 2 give circles every 2.
            if (xInterval > 0 && yInterval > 0 && yInterval < xInterval)
            {
                // The starting value is only a base; the first circle is drawn one interval past
                // it.
                start = yFirstTick;
                interval = yInterval;
            }

            //add circles
            for (double i = start + interval; i < m_MaxX; i += interval)
            {
                // Circles are drawn only up to MaxX, so the ring count follows the x extent alone.
                EllipseGeometry ellipse = new EllipseGeometry()
                {
                    RadiusX = i,
                    RadiusY = i,
                    Center = new Point(0, 0)
                };
                mapGeometry.Children.Add(ellipse);
            }

            //add rays
            for (double i = 0; i < 360; i += 15)
            {
                // The ray length from the autozoom methods is sqrt(10)·max|bound|, about 3.16
                // times the largest bound, so every ray runs past the plot corners. The strips and
                // the canvas edge hide what sticks out.
                LineGeometry angle = new LineGeometry()
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(0, m_MaxLength)
                };

                // Rotating about the origin in data units keeps all rays meeting at the polar
                // center.
                RotateTransform rotate = new RotateTransform(i, 0, 0);
                angle.Transform = rotate;

                mapGeometry.Children.Add(angle);
            }

            // The transparent fill keeps the circles from covering the background or each other.
            Path mapPath = new Path()
            {
                Fill = Brushes.Transparent,
                Stroke = m_GridColor,
                StrokeThickness = m_GridThickness,
                Opacity = 0.5,
                Data = mapGeometry
            };

            // After the flip, positive rotation angles turn counterclockwise on screen. The degree
            // labels in AddMarkers match this.
            AddYFlipTransform(mapPath.Data);
            // The grid is inserted first here, and AddChartBackground then inserts in front of it.
            m_Paths.Insert(0, mapPath);
        }

        /// <summary>
        /// Adds the markers.
        /// </summary>
        private void AddMarkers()
        {
            // All grid lines share one geometry and one path, so they take the same stroke and one
            // low opacity.
            GeometryGroup markerGeometry = new GeometryGroup();

            //vertical
            int marker_text_width_local = m_MarkerTextWidth;
            // The tick spacing is chosen so that one interval in pixels is at least as wide as a
            // label, which keeps labels from overlapping.
            int marker_text_height_local = m_MarkerTextHeight;
            // The title sizes are 0 when there is no title, so the tick labels shift only when a
            // title is present.
            int y_axis_label_width = GetYAxisLabelWidth();
            int x_axis_label_height = GetXAxisLabelHeight();
            // Tick labels are fully opaque, while the grid lines below draw at 0.2 opacity.
            double labelOpacity = 1;

            (double xFirstTick, double xInterval) = CalcLogicalAxisInfo(m_MinX, (m_MaxX - m_MinX), marker_text_width_local / m_ScaleX);

            // Ticks run from the first rounded tick up to, but not including, MaxX.
            for (double i = xFirstTick; i < m_MaxX; i += xInterval)
            {
                // The line is built in flipped y to match the flip added to this geometry below.
                LineGeometry line = new LineGeometry()
                {
                    StartPoint = new Point(i, -m_MaxY),
                    EndPoint = new Point(i, -m_MinY)
                };
                markerGeometry.Children.Add(line);

                // The format shows at least one decimal place and at most two. Example: 2 shows as
                // "2.0" and 0.125 as "0.13".
                string pos = string.Format("{0:0.0#}", i);
                // The labels sit in the bottom band above the x title, inside the bottom axis
                // strip.
                double ypos = m_Height - marker_text_height_local - x_axis_label_height;

                //marker text, placed at the bottom of the chart
                AddLabel(ConvertXtoActual(i) - (marker_text_width_local / 2.0), ypos, marker_text_width_local, HorizontalAlignment.Right, VerticalAlignment.Center, labelOpacity, pos, false);
            }

            //horizontal
            (double yFirstTick, double yInterval) = CalcLogicalAxisInfo(-m_MaxY, (m_MaxY - m_MinY), marker_text_height_local / m_ScaleY);
            // The y ticks loop over flipped values, -MaxY to -MinY, in step with the geometry
            // flip.
            for (double i = yFirstTick; i < -m_MinY; i += yInterval)
            {
                // Horizontal lines span only MinX..MaxX, so they stay inside the background
                // rectangle.
                LineGeometry line = new LineGeometry()
                {
                    StartPoint = new Point(m_MinX, i),
                    EndPoint = new Point(m_MaxX, i)
                };
                markerGeometry.Children.Add(line);

                // The label text is the flipped value i, so it shows -y; a tick for data y=3 reads
                // "-3.0".
                string pos = string.Format("{0:0.0#}", i);

                //marker text, placed at the left of the chart
                AddLabel(y_axis_label_width, ConvertYtoActual(i) - (marker_text_height_local / 2.0) - 1.1, marker_text_width_local, HorizontalAlignment.Left, VerticalAlignment.Center, labelOpacity, pos, false);
            }

            // The rotated y title is centered vertically in the plot area, with the text box as
            // wide as the canvas is tall.
            if (!string.IsNullOrEmpty(m_YAxisLabel))
            {
                // Y Axis label is empty if no y axis. YAxisLabel may just contain the unit.
                AddLabel(0, ((m_Height - marker_text_height_local - x_axis_label_height) / 2), m_Height, HorizontalAlignment.Center, VerticalAlignment.Center, labelOpacity, m_YAxisLabel, false, -90);
            }

            // The x title sits at the very bottom, right of the y title column.
            if (!string.IsNullOrEmpty(m_XAxisLabel))
            {
                // X Axis label is empty if no x axis. XAxisLabel may just contain the unit.
                AddLabel(y_axis_label_width, m_Height - marker_text_height_local, m_Width, HorizontalAlignment.Center, VerticalAlignment.Center, labelOpacity, m_XAxisLabel, false, 0);
            }

            // The degree labels sit on the screen row or column of the data origin. After the
            // flip, angles run counterclockwise from +x.
            if (m_bPolar)
            {
                // The degree labels are half transparent so they do not hide data near the edges.
                double polarLabelOpacity = 0.5;

                //marker text, placed at 0 degrees, right
                AddLabel(m_Width - marker_text_width_local, ConvertYtoActual(0), marker_text_width_local, HorizontalAlignment.Right, VerticalAlignment.Center, polarLabelOpacity, "0°", false);

                //marker text, placed at 180 degrees, left
                AddLabel(marker_text_width_local + y_axis_label_width, ConvertYtoActual(0), marker_text_width_local, HorizontalAlignment.Left, VerticalAlignment.Center, polarLabelOpacity, "180°", false);

                //marker text, placed at 90 degrees, top
                AddLabel(ConvertXtoActual(0) - (marker_text_width_local / 2), m_BorderThickness, marker_text_width_local, HorizontalAlignment.Center, VerticalAlignment.Center, polarLabelOpacity, "90°", false);

                //marker text, placed at 270 degrees, bottom
                AddLabel(ConvertXtoActual(0) - (marker_text_width_local / 2), m_Height - (2 * marker_text_height_local) - x_axis_label_height, marker_text_width_local, HorizontalAlignment.Center, VerticalAlignment.Center, polarLabelOpacity, "270°", false);
            }

            //create the path
            Path path = new Path()
            {
                Fill = Brushes.Transparent,
                Stroke = m_MarkersColor,
                StrokeThickness = m_MarkersThickness,
                Opacity = 0.2,
                Data = markerGeometry
            };
            // The marker path goes into m_Paths, so DrawPaths places it at the canvas center and
            // adds offset and scale like any data path. These 0,0 settings are replaced there.
            Canvas.SetLeft(path, 0);
            Canvas.SetTop(path, 0);

            // Lines built from negated y, flipped again, land back on data y.
            AddYFlipTransform(path.Data);

            // The markers are added after the background and polar grid but before the data paths,
            // so data draws on top of the grid lines.
            m_Paths.Add(path);
        }

        /// <summary>
        /// Calculates the first tick position and the tick interval of an axis.
        /// </summary>
        /// <param name="MinVal">Value on axis that corresponds to m_Min_* </param>
        /// <param name="LogicalDataRange">Min value to max value in plot. Used to compute a tick mark size. </param>
        /// <param name="LabelDataRange">The label width if x axis or the label height on y axis. Used to compute the minimum space a label takes in the ticks dimensions in the plot. i.e. compute tick mark size that won't interference. </param>
        /// <returns>The first tick position and the tick interval.</returns>
        private (double FirstTick, double Interval) CalcLogicalAxisInfo(double MinVal, double LogicalDataRange, double LabelDataRange)
        {
            // This is a 1-2-5 series across two decades; one entry is scaled by the range's power
            // of ten.
            double[] plottingIntervals = { 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0 };

            // The label range can be negative when a scale is negative, so only its size counts.
            double labelRange = Math.Abs(LabelDataRange);
            
            // The cast truncates toward zero. Example: a range of 350 gives 2, a scale of 100, and
            // candidate steps 10, 20, 50, 100 and so on. A range of 0.5 gives 0, a scale of 1.
            int numberOfdecimalPlaces = (int)Math.Log10(LogicalDataRange);
            
            double decimalPlaceScale = Math.Pow(10, numberOfdecimalPlaces);

            // If no candidate is as large as the label size, the interval falls back to a fixed 20
            // data units.
            double Interval = 20.0;
            foreach (var val in plottingIntervals)
            {
                double scaledVal = val * decimalPlaceScale;

                if (scaledVal >= labelRange)
                {
                    Interval = scaledVal;
                    break;
                }
            }

            // The first tick is MinVal rounded to a multiple of the interval, then moved up if it
            // fell below MinVal. Example: MinVal -7.3 with step 2 gives -8, which is raised to -6.
            double FirstTick = Math.Round(MinVal / Interval, MidpointRounding.AwayFromZero) * Interval;
            if (FirstTick < MinVal)
            {
                FirstTick += Interval;
            }

            // return first tick and interval
            return (FirstTick, Interval);
        }

        /// <summary>
        /// Gets the width of the y axis label.
        /// </summary>
        /// <returns></returns>
        private int GetYAxisLabelWidth()
        {
            // The rotated y title takes up one text height of width.
            if (!string.IsNullOrWhiteSpace(m_YAxisLabel))
            {
                //view as a rotated label - the width is the marker height
                return m_MarkerTextHeight;
            }

            return 0;
        }

        /// <summary>
        /// Gets the height of the x axis label.
        /// </summary>
        /// <returns></returns>
        private int GetXAxisLabelHeight()
        {
            // The x title takes up one text row.
            if (!string.IsNullOrWhiteSpace(m_XAxisLabel))
            {
                return m_MarkerTextHeight;
            }

            return 0;
        }

        /// <summary>
        /// Adds a marker
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="horizontal_alignment">The horizontal alignment.</param>
        /// <param name="vertical_alignment">The vertical alignment.</param>
        /// <param name="opacity">The opacity.</param>
        /// <param name="text">The text.</param>
        /// <param name="is_with_offset">Places the text with the previously computed controller offset</param>
        /// <param name="RotationDegrees">degrees to rotate text by</param>
        private void AddLabel(double x, double y, int width, HorizontalAlignment horizontal_alignment,
            VerticalAlignment vertical_alignment, double opacity, string text, bool is_with_offset, double RotationDegrees = 0)
        {
            // A read-only TextBox that ignores hits and cannot take focus acts as a label and
            // never takes mouse input from the chart.
            TextBox text_box = new TextBox()
            {
                Foreground = m_MarkersTextColor,
                Background = Brushes.Transparent,
                Text = text,
                HorizontalContentAlignment = horizontal_alignment,
                VerticalContentAlignment = vertical_alignment,
                IsReadOnly = true,
                IsHitTestVisible = false,
                Width = width,
                Height = m_MarkerTextHeight,
                BorderBrush = Brushes.Transparent,
                Opacity = opacity,
                Focusable = false
            };

            //place text with offset (only for custom drawn paths)
            if (is_with_offset)
            {
                // This path converts data coordinates directly and adds the box to the canvas at
                // once, instead of queueing it for DrawLabels. It skips the y negation that
                // ConvertYtoActual applies.
                Canvas.SetTop(text_box, (y + m_OffsetY) * m_ScaleY + m_CanvasCenterY);
                Canvas.SetLeft(text_box, (x + m_OffsetX) * m_ScaleX + m_CanvasCenterX);
                m_Canvas.Children.Add(text_box);
            }
            else
            {   
                // Center the text on the position by translating through the current rotation
                if (RotationDegrees != 0 && horizontal_alignment == HorizontalAlignment.Center)
                {
                    // The shift is half the box width, taken along the rotation angle, so a
                    // rotated centered title stays centered on x,y.
                    text_box.RenderTransform = new TranslateTransform(
                        -(width / 2) * Math.Cos(Math.PI * Math.Abs(RotationDegrees) / 180.0),
                        -(width / 2) * Math.Sin(Math.PI * Math.Abs(RotationDegrees) / 180.0));
                }
                if (RotationDegrees != 0)
                {
                    // A LayoutTransform swaps the measured width and height, so a -90 degree label
                    // takes up the text height horizontally.
                    text_box.LayoutTransform = new RotateTransform(RotationDegrees);
                }

                Canvas.SetTop(text_box, y);
                Canvas.SetLeft(text_box, x);
                // Queued labels are drawn last, in DrawLabels, above everything else.
                m_Labels.Add(text_box);
            }
        }

        
        /// <summary>
        /// Updates the minimum and maximum from the given geometry.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        private void UpdateMinMaxFromGeometry(Geometry geometry)
        {
            // The bounds grow by EdgeSpace times the geometry's size on each side. Example: width
            // 10 with 0.1 adds 1 on each side.
            double minx = (geometry.Bounds.Left) - (geometry.Bounds.Width * m_EdgeSpace);
            double maxx = (geometry.Bounds.Right) + (geometry.Bounds.Width * m_EdgeSpace);
            // y is negated because the bounds are in WPF y. Top and Bottom swap places when moved
            // into data y, which points up.
            double miny = -(geometry.Bounds.Bottom) - (geometry.Bounds.Height * m_EdgeSpace);
            double maxy = -(geometry.Bounds.Top) + (geometry.Bounds.Height * m_EdgeSpace);

            // Empty bounds carry infinite values, so they must not reach Min or Max.
            if (!geometry.Bounds.IsEmpty)
            {
                //don't allow unexpected results
                if ((geometry.Bounds.Width) < (m_MaxLineLength / 10.0))
                {
                    // Oversized geometry is treated as an unintended connection and does not widen
                    // this axis.
                    m_MinX = Math.Min(minx, m_MinX);
                    m_MaxX = Math.Max(maxx, m_MaxX);
                }

                if ((geometry.Bounds.Height) < (m_MaxLineLength / 10.0))
                {
                    m_MinY = Math.Min(miny, m_MinY);
                    m_MaxY = Math.Max(maxy, m_MaxY);
                }
            }
        }

        /// <summary>
        /// Refreshes the scaling and offsets for a polar plot from the current min/max values
        /// </summary>
        private void RefreshToAutozoomPolar()
        {
            // Set to default before the autozoom in case we do not have relevant data for the graph
            if (((m_MaxX - m_MinX) > (m_MaxLineLength / 10.0)) || ((m_MaxX - m_MinX) < 1.0)) //protect against huge or tiny numbers as well
            {
                // A span outside 1..1e9 falls back to the default range, which also avoids
                // dividing by zero below.
                m_MinX = m_DefaultMinX;
                m_MaxX = m_DefaultMaxX;
            }

            if (((m_MaxY - m_MinY) > (m_MaxLineLength / 10.0)) || ((m_MaxY - m_MinY) < 1.0)) //protect against huge or tiny numbers as well
            {
                m_MinY = m_DefaultMinY;
                m_MaxY = m_DefaultMaxY;
            }

            // Scaling stuff
            int yAxisLabelWidth = GetYAxisLabelWidth();
            int xAxisLabelHeight = GetXAxisLabelHeight();

            //canvas center = (width/2.0, height/2.0)
            m_CanvasCenterX = (m_Width + m_MarkerTextWidth + yAxisLabelWidth) / 2.0;
            // The center of the plot area leaves out the left label column and the bottom label
            // band.
            m_CanvasCenterY = (m_Height - m_MarkerTextHeight - xAxisLabelHeight) / 2.0;

            //offset found from 0 as center
            m_OffsetX = -(m_MaxX + m_MinX) / 2.0;
            m_OffsetY = (m_MaxY + m_MinY) / 2.0;

            double canvasWidth = (m_Width - m_MarkerTextWidth - yAxisLabelWidth - m_BorderThickness);
            double canvasHeight = (m_Height - m_MarkerTextHeight - xAxisLabelHeight - m_BorderThickness);
            // The two axes scale independently, so circles show as ellipses unless both ranges
            // match the plot's aspect ratio.
            m_ScaleX = canvasWidth / (m_MaxX - m_MinX);
            m_ScaleY = canvasHeight / (m_MaxY - m_MinY);

            //get the largest distance from the origin
            double region_check = Math.Max(Math.Max(Math.Abs(m_MaxX), Math.Abs(m_MinX)), Math.Max(Math.Abs(m_MaxY), Math.Abs(m_MinY)));
            // sqrt(10·r²) is r·3.162, which is longer than the plot's half-diagonal.
            m_MaxLength = Math.Sqrt(region_check * region_check * 10); //assures the rays always reach past the chart edges
        }

        /// <summary>
        /// Fits the x/y plot so that data (0,0) lands on the lower-left corner of the plot area.
        /// With zero offset, MinX and MinY should be 0 for the data to fill the area from that
        /// corner.
        /// </summary>
        private void RefreshToAutozoom()
        {
            // Set to default before the autozoom in case we do not have relevant data for the graph
            if (((m_MaxX - m_MinX) > (m_MaxLineLength / 10.0)) || ((m_MaxX - m_MinX) < 1.0)) //protect against huge or tiny numbers as well
            {
                // The same 1..1e9 span guard as the polar mode keeps both scales finite and
                // nonzero.
                m_MinX = m_DefaultMinX;
                m_MaxX = m_DefaultMaxX;
            }

            if (((m_MaxY - m_MinY) > (m_MaxLineLength / 10.0)) || ((m_MaxY - m_MinY) < 1.0)) //protect against huge or tiny numbers as well
            {
                m_MinY = m_DefaultMinY;
                m_MaxY = m_DefaultMaxY;
            }

            // Scaling stuff
            int yAxisLabelWidth = GetYAxisLabelWidth();
            int xAxisLabelHeight = GetXAxisLabelHeight();

            m_ScaleX = (m_Width - m_MarkerTextWidth - yAxisLabelWidth - m_BorderThickness) / (m_MaxX - m_MinX);
            m_ScaleY = (m_Height - m_MarkerTextHeight - xAxisLabelHeight - m_BorderThickness) / (m_MaxY - m_MinY);
            // Data x=0 sits just right of the tick labels, and y=0 sits just above the bottom
            // band.
            m_CanvasCenterX = m_MarkerTextWidth + yAxisLabelWidth; // including y axis label if it's there
            m_CanvasCenterY = m_Height - m_MarkerTextHeight - xAxisLabelHeight;
            m_OffsetX = 0;
            m_OffsetY = 0;
            //get the largest distance from the origin
            double region_check = Math.Max(Math.Max(Math.Abs(m_MaxX), Math.Abs(m_MinX)), Math.Max(Math.Abs(m_MaxY), Math.Abs(m_MinY)));
            m_MaxLength = Math.Sqrt(region_check * region_check * 10); //assures the rays always reach past the chart edges
        }

        /// <summary>
        /// Generates the default offset.
        /// </summary>
        /// <returns></returns>
        private TransformGroup GenerateDefaultOffset()
        {
            // Children apply in order: translate, then scale, and after that any earlier
            // transforms. Data is therefore offset in data units before being scaled to pixels.
            return new TransformGroup()
            {
                Children =
                {
                    //offset
                    new TranslateTransform(m_OffsetX, m_OffsetY),
                    //scale
                    new ScaleTransform(m_ScaleX, m_ScaleY),
                },
            };
        }

        /// <summary>
        /// Adds the default offset.
        /// </summary>
        /// <param name="Data">The data.</param>
        private void AddDefaultOffset(Geometry Data)
        {
            // Any existing transform, such as the Y flip, goes last, so it applies after the
            // offset and scale.
            TransformGroup offsetAndScalTrans = GenerateDefaultOffset();

            //connect to rest of transforms
            offsetAndScalTrans.Children.Add(Data.Transform);

            //replace
            Data.Transform = offsetAndScalTrans;
        }

        /// <summary>
        /// Adds the y flip.
        /// </summary>
        /// <param name="Data">The data.</param>
        private void AddYFlipTransform(Geometry Data)
        {
            // The flip scales about the origin, so it is exact only while it is applied around
            // data 0,0.
            Data.AddTransform(new ScaleTransform(1, -1));
        }

        /// <summary>
        /// Converts x to actual.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns></returns>
        private double ConvertXtoActual(double x)
        {
            // Matches the transform chain: offset, then scale, then a shift to the canvas center.
            return ((x + m_OffsetX) * m_ScaleX) + m_CanvasCenterX;
        }

        /// <summary>
        /// Converts y to actual.
        /// </summary>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        private double ConvertYtoActual(double y)
        {
            // The y result is negated because screen y points down. It is the exact inverse of
            // ConvertActualToY.
            return -((y + m_OffsetY) * m_ScaleY) + m_CanvasCenterY;
        }

        /// <summary>
        /// Converts data to actual.
        /// </summary>
        /// <param name="DataPoint">The data point.</param>
        /// <returns></returns>
        private Point ConvertDataToActual(Point DataPoint)
        {
            return new Point()
            {
                X = ConvertXtoActual(DataPoint.X),
                Y = ConvertYtoActual(DataPoint.Y)
            };
        }

        /// <summary>
        /// Converts the actual coordinate to the internal data coordinate
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns></returns>
        public double ConvertActualToX(double x)
        {
            // Inverse of ConvertXtoActual, used to map screen points such as mouse positions back
            // to data.
            return ((x - m_CanvasCenterX) / m_ScaleX) - m_OffsetX;
        }

        /// <summary>
        /// Converts the actual coordinate to the internal data coordinate
        /// </summary>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public double ConvertActualToY(double y)
        {
            return -((y - m_CanvasCenterY) / m_ScaleY) - m_OffsetY;
        }

        /// <summary>
        /// Converts the actual coordinate to the internal data coordinate
        /// </summary>
        /// <param name="ScreenPoint"></param>
        /// <returns></returns>
        public Point ConvertActualToData(Point ScreenPoint)
        {
            return new Point()
            {
                X = ConvertActualToX(ScreenPoint.X),
                Y = ConvertActualToY(ScreenPoint.Y),
            };
        }

        /// <summary>
        /// Creates the various WPF shapes
        /// </summary>
        /// <param name="SymbolInfo">The data</param>
        /// <param name="DataCoordsSymbolPoint"></param>
        /// <returns></returns>
        private GeometryGroup CreateSymbol(ChartDataSymbol SymbolInfo, Point DataCoordsSymbolPoint)
        {
            // Symbols are built in pixel coordinates, so their Size is in pixels whatever the
            // zoom.
            GeometryGroup symbol = new GeometryGroup();

            Point SymbolPoint = ConvertDataToActual(DataCoordsSymbolPoint);
            
            // An unknown type falls through with an empty group, and only the rotation is added.
            switch (SymbolInfo.SymbolType)
            {
                case ChartDataSymbolTypes.Circle:
                    {
                        EllipseGeometry ellipse = new EllipseGeometry()
                        {
                            RadiusX = SymbolInfo.Size / 2.0,
                            RadiusY = SymbolInfo.Size / 2.0,
                            Center = SymbolPoint
                        };
                        symbol.Children.Add(ellipse);
                        break;
                    }
                case ChartDataSymbolTypes.Square:
                    {
                        RectangleGeometry square = new RectangleGeometry()
                        {
                            Rect = new Rect()
                            {
                                X = SymbolPoint.X - (SymbolInfo.Size / 2.0),
                                Y = SymbolPoint.Y - (SymbolInfo.Size / 2.0),
                                Width = SymbolInfo.Size,
                                Height = SymbolInfo.Size
                            }
                        };
                        symbol.Children.Add(square);
                        break;
                    }
                case ChartDataSymbolTypes.Triangle:
                    {
                        double radius = SymbolInfo.Size / 2.0;
                        // sin(120°) is about 0.866. The base corners sit at ±0.866·r, and the apex
                        // is r above the center, giving an equilateral triangle inside a circle of
                        // radius r.
                        double SymMod = Math.Sin(2.0943951023931953); // sin (120 degree)
                        PathGeometry geometry = new PathGeometry();

                        PathFigure figure = new PathFigure();
                        figure.StartPoint = new Point(SymbolPoint.X, SymbolPoint.Y - radius);

                        // The default Y axis is inverted, this will not account for this.
                        // Subtract the Y co-ordinate to set the position as above the given Y co-ordinate.
                        // Add to set the position below the given Y co-ordinate.
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + SymMod * radius,
                            SymbolPoint.Y - (-0.5 * radius)), true));

                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + (-SymMod) * radius,
                            SymbolPoint.Y - (-0.5 * radius)), true));

                        figure.Segments.Add(new LineSegment(figure.StartPoint, true));
                        geometry.Figures.Add(figure);
                        symbol.Children.Add(geometry);
                        break;
                    }

                case ChartDataSymbolTypes.OffsetTriangle:
                    {
                        double Size = SymbolInfo.Size;
                        // tan(120°) is about -1.732, so the offset is negative and the two base
                        // corners swap sides. The apex is at the point itself, and the base is
                        // Size pixels above it.
                        double offset = Size / Math.Tan(Math.PI * (2.0 / 3.0));
                        PathGeometry geometry = new PathGeometry();

                        PathFigure figure = new PathFigure();
                        figure.StartPoint = new Point(SymbolPoint.X, SymbolPoint.Y);

                        // The default Y axis is inverted, this will not account for this.
                        // Subtract the Y co-ordinate to set the position as above the given Y co-ordinate.
                        // Add to set the position below the given Y co-ordinate.
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + offset, SymbolPoint.Y - Size), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X - offset, SymbolPoint.Y - Size), true));
                        figure.Segments.Add(new LineSegment(figure.StartPoint, true));
                        geometry.Figures.Add(figure);
                        symbol.Children.Add(geometry);
                        break;
                    }

                case ChartDataSymbolTypes.Arrow:
                    {
                        // This symbol looks like a closed arrow head.
                        double Size = SymbolInfo.Size;
                        // This is half the offset of OffsetTriangle, so the head is narrower: each
                        // side reaches about 0.289·Size.
                        double offset = Size / 2.0 / Math.Tan(Math.PI * (2.0 / 3.0));
                        PathGeometry geometry = new PathGeometry();

                        PathFigure figure = new PathFigure();
                        figure.StartPoint = new Point(SymbolPoint.X, SymbolPoint.Y);

                        // The default Y axis is inverted, this will not account for this.
                        // Subtract the Y co-ordinate to set the position as above the given Y co-ordinate.
                        // Add to set the position below the given Y co-ordinate.
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + offset, SymbolPoint.Y - Size), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X - offset, SymbolPoint.Y - Size), true));
                        figure.Segments.Add(new LineSegment(figure.StartPoint, true));
                        geometry.Figures.Add(figure);
                        symbol.Children.Add(geometry);
                        break;
                    }

                case ChartDataSymbolTypes.X:
                    {
                        double radius = SymbolInfo.Size / 2.0;
                        // Each bar is Size/4 thick and Size long.
                        double SymMod = SymbolInfo.Size / 8.0;

                        // Create an X shape consisting of 2 lines meeting at the center.
                        RectangleGeometry RectVertical = new RectangleGeometry(
                                        new Rect()
                                        {
                                            X = SymbolPoint.X - SymMod,
                                            Y = SymbolPoint.Y - radius,
                                            Width = SymMod * 2,
                                            Height = radius * 2
                                        });

                        // The default Y axis is inverted, this will not account for this.
                        // Subtract the Y co-ordinate to set the position as above the given Y co-ordinate.
                        // Add to set the position below the given Y co-ordinate.
                        RectangleGeometry RectHorizontal = new RectangleGeometry(
                                        new Rect()
                                        {
                                            X = SymbolPoint.X - radius,
                                            Y = SymbolPoint.Y - SymMod,
                                            Width = radius * 2,
                                            Height = SymMod * 2,
                                        });

                        // The union of the two bars makes a plus sign, and the 45 degree rotation
                        // about the center turns it into an X.
                        CombinedGeometry XShape = new CombinedGeometry(GeometryCombineMode.Union, RectVertical, RectHorizontal);
                        // Rotate will be done in the flattened x path.
                        XShape.Transform = new RotateTransform(45, SymbolPoint.X, SymbolPoint.Y);

                        // We need to flatten to a path so that it renders context sensitive to it's Y co-ordinate. 
                        symbol.Children.Add(XShape.GetFlattenedPathGeometry());
                        break;
                    }

                case ChartDataSymbolTypes.Bar:
                    {
                        // A horizontal bar, Size long and Size/4 thick; RotationDeg turns it.
                        RectangleGeometry bar = new RectangleGeometry(
                                        new Rect()
                                        {
                                            X = SymbolPoint.X - (SymbolInfo.Size / 2.0),
                                            Y = SymbolPoint.Y - (SymbolInfo.Size / 8.0),
                                            Width = SymbolInfo.Size,
                                            Height = SymbolInfo.Size / 4.0
                                        });
                        symbol.Children.Add(bar);
                        break;
                    }

                case ChartDataSymbolTypes.Star4:
                    {
                        // Four points at Size/2 on the axes, joined through inner corners at a
                        // quarter of that on the diagonals.
                        double radius = SymbolInfo.Size / 2.0;
                        double inner = radius / 4.0;
                        PathGeometry geometry = new PathGeometry();

                        PathFigure figure = new PathFigure();
                        figure.StartPoint = new Point(SymbolPoint.X, SymbolPoint.Y - radius);
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + inner, SymbolPoint.Y - inner), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + radius, SymbolPoint.Y), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X + inner, SymbolPoint.Y + inner), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X, SymbolPoint.Y + radius), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X - inner, SymbolPoint.Y + inner), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X - radius, SymbolPoint.Y), true));
                        figure.Segments.Add(new LineSegment(new Point(SymbolPoint.X - inner, SymbolPoint.Y - inner), true));
                        figure.Segments.Add(new LineSegment(figure.StartPoint, true));
                        geometry.Figures.Add(figure);
                        symbol.Children.Add(geometry);
                        break;
                    }

                case ChartDataSymbolTypes.None:
                    {
                        // No symbol required.
                        break;
                    }
            }

            // The user rotation is added in front of any existing transform and pivots about the
            // symbol's pixel center, so the shape stays in place.
            symbol.AddTransform(new RotateTransform(SymbolInfo.RotationDeg, SymbolPoint.X, SymbolPoint.Y));

            return symbol;
        }
    }
}
