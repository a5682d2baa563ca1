// Plain stand-in for the chart renderer's pipeline (compiled into DevExpress.XtraCharts): a chart
// that runs a diagram as the renderer would (series view data, ranges, view data, series layout,
// graphics commands) and renders the command tree onto a System.Drawing.Graphics, with the
// appearances, view data, coordinates and graphics commands that XYDiagram uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevExpress.XtraCharts.Native {
	/// <summary>A chart with one diagram and its series.</summary>
	public class Chart : ChartElement {
		private readonly Diagram diagram;
		private readonly List<Series> series = new List<Series>();
		private readonly RootAppearance appearance = new RootAppearance();
		private readonly HitTestController hitTestController = new HitTestController();
		public Chart(Diagram diagram) {
			this.diagram = diagram;
			diagram.Owner = this;
		}
		public Diagram Diagram { get { return diagram; } }
		public List<Series> Series { get { return series; } }
		public RootAppearance Appearance { get { return appearance; } }
		internal HitTestController HitTestController { get { return hitTestController; } }
		public event EventHandler ElementChanging;
		public event EventHandler ElementChanged;
		protected override void Changing() {
			if(ElementChanging != null)
				ElementChanging(this, EventArgs.Empty);
		}
		protected override void Changed() {
			if(ElementChanged != null)
				ElementChanged(this, EventArgs.Empty);
		}
		/// <summary>Lays the diagram out in the bounds and draws it; a diagram that lays out nothing draws nothing.</summary>
		public void Draw(Graphics graphics, Rectangle bounds) {
			INativeGraphics gr = diagram.CreateNativeGraphics(graphics, IntPtr.Zero, bounds.Size);
			SeriesViewData[] seriesViewData = series.ConvertAll(s => diagram.CalculateSeriesViewData(s.View)).ToArray();
			diagram.UpdateRanges(series.ToArray());
			DiagramViewData viewData = diagram.CalculateViewData(gr, bounds, bounds, seriesViewData);
			diagram.CalculateSeriesLayout(gr, viewData, seriesViewData);
			GraphicsCommand command = diagram.CreateGraphicsCommand(gr, viewData, seriesViewData);
			if(command != null)
				command.Render(gr);
		}
		protected override ChartElement CreateObjectForClone() {
			return new Chart((Diagram)diagram.Clone());
		}
	}

	public interface IXYDiagram {
		AxisBase AxisX { get; }
		AxisBase AxisY { get; }
	}

	#region Appearance
	public class GridLinesAppearance {
		public Color Color = Color.LightGray;
	}
	public class AxisAppearance {
		public GridLinesAppearance GridLinesAppearance = new GridLinesAppearance();
	}
	public class XYDiagramAppearance {
		public Color BackColor = Color.White;
		public Color BorderColor = Color.Gray;
		public RectangleFillStyle FillStyle = new RectangleFillStyle(null) { FillMode = FillMode.Solid };
		public AxisAppearance AxisAppearance = new AxisAppearance();
	}
	public class RootAppearance {
		public XYDiagramAppearance XYDiagramAppearance = new XYDiagramAppearance();
	}
	public static class CommonUtils {
		private static readonly RootAppearance defaultAppearance = new RootAppearance();
		/// <summary>The appearance of the element's chart, or the default one outside a chart.</summary>
		public static RootAppearance GetActualAppearance(ChartElement element) {
			Chart chart = element.Chart;
			return chart != null ? chart.Appearance : defaultAppearance;
		}
	}
	#endregion

	#region Hit testing
	public class HitTestState {
		/// <summary>The element is highlighted, as under the mouse.</summary>
		public bool Hot { get; set; }
		public bool Normal { get { return !Hot; } }
	}
	public interface IHitTest {
		HitTestState State { get; }
	}
	public class HitTestController {
	}
	#endregion

	#region View data
	public class SeriesViewData {
		internal GraphicsCommand CreateSeriesLabelConnectorGraphicsCommand() {
			return null;
		}
		internal GraphicsCommand CreateSeriesLabelGraphicsCommand() {
			return null;
		}
	}
	public class XYDiagramSeriesViewData : SeriesViewData {
		public XYDiagramSeriesViewData(SeriesViewBase view) {
		}
		internal void CalculateSeriesLabelsViewData(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator) {
		}
		internal void CalculateDiagramBoundsCorrection(RectangleCorrection correction) {
		}
		internal void CalculateLayout(XYDiagramCoordsCalculator coordsCalculator) {
		}
	}
	public class DiagramViewData {
	}
	public class XYDiagramViewData : DiagramViewData {
		public XYDiagramViewData(Rectangle diagramBounds, XYDiagramCoordsCalculator coordsCalculator, AxisViewData axisXViewData, AxisViewData axisYViewData) {
			CoordsCalculator = coordsCalculator;
			AxisXViewData = axisXViewData;
			AxisYViewData = axisYViewData;
		}
		public XYDiagramCoordsCalculator CoordsCalculator { get; private set; }
		public AxisViewData AxisXViewData { get; private set; }
		public AxisViewData AxisYViewData { get; private set; }
		public Rectangle MappingBounds { get { return CoordsCalculator.Bounds; } }
	}
	public class XYDiagramCoordsCalculator {
		public XYDiagramCoordsCalculator(XYDiagram diagram, Rectangle bounds) {
			Bounds = bounds;
		}
		public Rectangle Bounds { get; private set; }
	}
	public class LabelItemsStorage {
		public int OverallExtent { get; set; }
	}
	public class AxisGridData {
		private readonly LabelItemsStorage labelItemsStorage = new LabelItemsStorage();
		public AxisGridData(int labelExtent) {
			labelItemsStorage.OverallExtent = labelExtent;
		}
		public LabelItemsStorage LabelItemsStorage { get { return labelItemsStorage; } }
		/// <summary>
		/// Always empty here, so no axis yields values or minor values for grid lines to sit on;
		/// the library computes these from the axis range.
		/// </summary>
		public double[] Values { get { return new double[0]; } }
		public double[] GetMinorValues() {
			return new double[0];
		}
	}
	public class AxisViewData {
		public AxisViewData(AxisGridData gridData) {
			GridData = gridData;
		}
		public AxisGridData GridData { get; private set; }
	}
	/// <summary>What sticks out of the diagram bounds; nothing here does, so it never corrects.</summary>
	public class RectangleCorrection {
		public RectangleCorrection(Rectangle bounds) {
		}
		public bool MustCorrect { get { return false; } }
		public Rectangle Correct(Rectangle bounds) {
			return bounds;
		}
		public static RectangleCorrection Combine(RectangleCorrection first, RectangleCorrection second) {
			return second;
		}
	}
	#endregion

	#region Graphics
	public struct DiagramPoint {
		public DiagramPoint(double x, double y) {
			X = x;
			Y = y;
		}
		public double X { get; private set; }
		public double Y { get; private set; }
	}
	public struct ZPlaneRectangle {
		public ZPlaneRectangle(DiagramPoint location, double width, double height) {
			Location = location;
			Width = width;
			Height = height;
		}
		public DiagramPoint Location { get; private set; }
		public double Width { get; private set; }
		public double Height { get; private set; }
		public static explicit operator ZPlaneRectangle(Rectangle rect) {
			return new ZPlaneRectangle(new DiagramPoint(rect.X, rect.Y), rect.Width, rect.Height);
		}
		public static implicit operator RectangleF(ZPlaneRectangle rect) {
			return new RectangleF((float)rect.Location.X, (float)rect.Location.Y, (float)rect.Width, (float)rect.Height);
		}
	}
	public interface INativeGraphics {
		void FillRectangle(Color color, RectangleF bounds);
		void DrawImage(Image image, RectangleF bounds);
		void PushClip(RectangleF bounds);
		void PopClip();
	}
	public class GdiPlusGraphics : INativeGraphics {
		private readonly Graphics graphics;
		private readonly Stack<GraphicsState> states = new Stack<GraphicsState>();
		public GdiPlusGraphics(Graphics graphics) {
			this.graphics = graphics;
		}
		public void FillRectangle(Color color, RectangleF bounds) {
			using(Brush brush = new SolidBrush(color))
				graphics.FillRectangle(brush, bounds);
		}
		public void DrawImage(Image image, RectangleF bounds) {
			graphics.DrawImage(image, bounds);
		}
		public void PushClip(RectangleF bounds) {
			states.Push(graphics.Save());
			graphics.SetClip(bounds, CombineMode.Intersect);
		}
		public void PopClip() {
			graphics.Restore(states.Pop());
		}
	}
	public static class GraphicUtils {
		public static Rectangle InflateRect(Rectangle rect, int x, int y) {
			rect.Inflate(x, y);
			return rect;
		}
		public static bool CheckRectangle(Rectangle rect) {
			return rect.Width > 0 && rect.Height > 0;
		}
		public static Color GetColor(Color color, HitTestState state) {
			return color;
		}
	}
	public static class ThicknessUtils {
		public static int HalfFirst(int thickness, INativeGraphics gr) {
			return thickness / 2;
		}
		public static int HalfSecond(int thickness, INativeGraphics gr) {
			return thickness - thickness / 2;
		}
	}
	/// <summary>A node of the drawing: draws itself, then its children in order.</summary>
	public class GraphicsCommand {
		private readonly List<GraphicsCommand> children = new List<GraphicsCommand>();
		public void AddChildCommand(GraphicsCommand command) {
			if(command != null)
				children.Add(command);
		}
		public virtual void Render(INativeGraphics gr) {
			foreach(GraphicsCommand child in children)
				child.Render(gr);
		}
	}
	public class ContainerGraphicsCommand : GraphicsCommand {
	}
	public class HitTestingGraphicsCommand : GraphicsCommand {
		/// <summary>
		/// The controller, element and bounds are dropped, so nothing drawn here can be found by a
		/// hit test; the library's chart reports what lies under a point.
		/// </summary>
		public HitTestingGraphicsCommand(HitTestController controller, IHitTest element, Rectangle bounds) {
		}
	}
	public class ClippingGraphicsCommand : GraphicsCommand {
		private readonly ZPlaneRectangle bounds;
		public ClippingGraphicsCommand(ZPlaneRectangle bounds) {
			this.bounds = bounds;
		}
		public override void Render(INativeGraphics gr) {
			gr.PushClip(bounds);
			base.Render(gr);
			gr.PopClip();
		}
	}
	public class SolidRectangleGraphicsCommand : GraphicsCommand {
		public SolidRectangleGraphicsCommand(ZPlaneRectangle bounds, Color color) {
			Bounds = bounds;
			Color = color;
		}
		public ZPlaneRectangle Bounds { get; private set; }
		public Color Color { get; private set; }
		public override void Render(INativeGraphics gr) {
			gr.FillRectangle(Color, Bounds);
			base.Render(gr);
		}
	}
	public class ImageGraphicsCommand : GraphicsCommand {
		private readonly ZPlaneRectangle bounds;
		private readonly Image image;
		public ImageGraphicsCommand(ZPlaneRectangle bounds, Image image) {
			this.bounds = bounds;
			this.image = image;
		}
		public override void Render(INativeGraphics gr) {
			gr.DrawImage(image, bounds);
			base.Render(gr);
		}
	}
	#endregion
}
