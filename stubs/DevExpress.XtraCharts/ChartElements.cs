// Plain stand-in for the chart renderer's elements that XYDiagram builds on (compiled into
// DevExpress.XtraCharts): the element base, the diagram base, axes, fill style, shadow, background
// image, constant lines, strips and series. Only what XYDiagram and the stand-in chart use; axes,
// grid lines, strips, constant lines and series lay out nothing and draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraCharts.Native;

namespace DevExpress.XtraCharts {
	public abstract class ChartElement : ICloneable, IDisposable {
		private ChartElement owner;
		private bool isDisposed;
		protected ChartElement() {
		}
		protected ChartElement(ChartElement owner) {
			this.owner = owner;
		}
		public ChartElement Owner {
			get { return owner; }
			internal set { owner = value; }
		}
		/// <summary>The chart this element belongs to, or null.</summary>
		protected internal Chart Chart {
			get { return this as Chart ?? (owner != null ? owner.Chart : null); }
		}
		protected internal virtual bool Loading {
			get { return owner != null && owner.Loading; }
		}
		protected bool IsDisposed {
			get { return isDisposed; }
		}
		/// <summary>Changes are passed up to the chart, except while loading.</summary>
		protected virtual void Changing() {
			if(!Loading && owner != null)
				owner.Changing();
		}
		protected virtual void Changed() {
			if(!Loading && owner != null)
				owner.Changed();
		}
		protected internal virtual bool ShouldSerialize() {
			return false;
		}
		public virtual void Assign(ChartElement obj) {
		}
		protected abstract ChartElement CreateObjectForClone();
		public object Clone() {
			ChartElement clone = CreateObjectForClone();
			clone.Assign(this);
			return clone;
		}
		protected virtual void Dispose(bool disposing) {
			isDisposed = true;
		}
		public void Dispose() {
			Dispose(true);
		}
	}

	public abstract class Diagram : ChartElement, IHitTest {
		private readonly HitTestState hitTestState = new HitTestState();
		HitTestState IHitTest.State {
			get { return hitTestState; }
		}
		protected internal abstract INativeGraphics CreateNativeGraphics(Graphics gr, IntPtr hDC, Size size);
		protected internal abstract SeriesViewData CalculateSeriesViewData(SeriesViewBase view);
		protected internal abstract DiagramViewData CalculateViewData(INativeGraphics gr, Rectangle chartBounds, Rectangle diagramBounds, SeriesViewData[] seriesViewData);
		protected internal abstract void CalculateSeriesLayout(INativeGraphics gr, DiagramViewData viewData, SeriesViewData[] seriesViewData);
		protected internal abstract GraphicsCommand CreateGraphicsCommand(INativeGraphics gr, DiagramViewData viewData, SeriesViewData[] seriesViewData);
		protected internal abstract bool Contains(object obj);
		protected internal abstract void UpdateRanges(Series[] actualSeries);
		protected internal abstract ILegendItem[] GetLegendItems();
		/// <summary>Series draw nothing here, nor do their shadows.</summary>
		protected GraphicsCommand CreateSeriesGraphicsCommand(SeriesViewData[] seriesViewData) {
			return null;
		}
		protected GraphicsCommand CreateSeriesShadowGraphicsCommand(SeriesViewData[] seriesViewData) {
			return null;
		}
	}

	public interface ILegendItem {
	}

	public enum AxisPosition {
		Min,
		Max
	}

	public class ConstantLine : ChartElement, ILegendItem {
		/// <summary>Drawn behind the series rather than in front of them.</summary>
		public bool ShowBehind { get; set; }
		internal GraphicsCommand CreateGraphicsCommand(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator) {
			return null;
		}
		protected override ChartElement CreateObjectForClone() {
			return new ConstantLine();
		}
	}

	public class Strip : ChartElement, ILegendItem {
		protected override ChartElement CreateObjectForClone() {
			return new Strip();
		}
	}

	/// <summary>An axis's constant lines or strips; each one is a legend item.</summary>
	public class LegendItemCollection<T> : List<T> where T : ILegendItem {
		internal ILegendItem[] GetLegendItems() {
			return ConvertAll(item => (ILegendItem)item).ToArray();
		}
	}

	public class GridLines {
		internal GraphicsCommand CreateMinorContentGraphicsCommand(XYDiagramCoordsCalculator coordsCalculator, double[] values, GridLinesAppearance appearance) {
			return null;
		}
		internal GraphicsCommand CreateGraphicsCommand(XYDiagramCoordsCalculator coordsCalculator, double[] values, GridLinesAppearance appearance) {
			return null;
		}
	}

	public abstract class AxisBase : ChartElement {
		private bool reverse;
		private bool interlaced;
		private AxisPosition position;
		private int thickness = 1;
		private int tickmarksLength = 5;
		private int labelExtent = 20;
		private readonly LegendItemCollection<ConstantLine> constantLines = new LegendItemCollection<ConstantLine>();
		private readonly LegendItemCollection<Strip> strips = new LegendItemCollection<Strip>();
		private readonly GridLines gridLines = new GridLines();
		protected AxisBase(ChartElement owner) : base(owner) {
		}
		public bool Reverse { get { return reverse; } set { Changing(); reverse = value; Changed(); } }
		public bool Interlaced { get { return interlaced; } set { Changing(); interlaced = value; Changed(); } }
		public AxisPosition Position { get { return position; } set { Changing(); position = value; Changed(); } }
		public int Thickness { get { return thickness; } set { Changing(); thickness = value; Changed(); } }
		public int TickmarksLength { get { return tickmarksLength; } set { Changing(); tickmarksLength = value; Changed(); } }
		/// <summary>The space the axis labels take across the axis, in pixels.</summary>
		public int LabelExtent { get { return labelExtent; } set { Changing(); labelExtent = value; Changed(); } }
		public LegendItemCollection<ConstantLine> ConstantLines { get { return constantLines; } }
		public LegendItemCollection<Strip> Strips { get { return strips; } }
		public GridLines GridLines { get { return gridLines; } }
		/// <summary>The space the axis takes across itself: the line, the tickmarks and the labels.</summary>
		internal int CalcExtent(INativeGraphics gr, int labelExtent) {
			return thickness + tickmarksLength + labelExtent;
		}
		internal AxisGridData CreateGridData(INativeGraphics gr, Rectangle bounds) {
			return new AxisGridData(labelExtent);
		}
		internal AxisViewData CalculateViewData(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator, AxisGridData gridData) {
			return new AxisViewData(gridData);
		}
		internal void CalculateDiagramBoundsCorrection(RectangleCorrection correction, AxisViewData viewData) {
		}
		internal GraphicsCommand CreateInterlacedAreasCommand(XYDiagramCoordsCalculator coordsCalculator, AxisViewData viewData) {
			return null;
		}
		internal GraphicsCommand CreateStripsCommand(XYDiagramCoordsCalculator coordsCalculator) {
			return null;
		}
		internal GraphicsCommand CreateGraphicsCommand(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator, AxisGridData gridData) {
			return null;
		}
		internal ConstantLine[] GetBehindConstantLines() {
			return constantLines.FindAll(line => line.ShowBehind).ToArray();
		}
		internal ConstantLine[] GetFrontConstantLines() {
			return constantLines.FindAll(line => !line.ShowBehind).ToArray();
		}
		internal bool Contains(object obj) {
			return obj == gridLines || obj is ConstantLine && constantLines.Contains((ConstantLine)obj) || obj is Strip && strips.Contains((Strip)obj);
		}
		protected internal override bool ShouldSerialize() {
			return reverse || interlaced || position != AxisPosition.Min || thickness != 1 || tickmarksLength != 5 || labelExtent != 20;
		}
		public override void Assign(ChartElement obj) {
			base.Assign(obj);
			AxisBase axis = obj as AxisBase;
			if(axis == null)
				return;
			reverse = axis.reverse;
			interlaced = axis.interlaced;
			position = axis.position;
			thickness = axis.thickness;
			tickmarksLength = axis.tickmarksLength;
			labelExtent = axis.labelExtent;
		}
	}

	public abstract class Axis : AxisBase {
		protected Axis(ChartElement owner) : base(owner) {
		}
		/// <summary>The axes take no range from the series here.</summary>
		internal static void UpdateAxisRanges(Axis axisX, Axis axisY, Series[] series) {
		}
	}

	public class AxisX : Axis {
		public AxisX(ChartElement owner) : base(owner) {
		}
		protected override ChartElement CreateObjectForClone() {
			return new AxisX(null);
		}
	}

	public class AxisY : Axis {
		public AxisY(ChartElement owner) : base(owner) {
		}
		protected override ChartElement CreateObjectForClone() {
			return new AxisY(null);
		}
	}

	/// <summary>
	/// The library's FillMode also offers Gradient and Hatch; here only Empty and Solid exist.
	/// </summary>
	public enum FillMode {
		Empty,
		Solid
	}

	public class FillOptions {
		/// <summary>
		/// Here the second colour is ignored and every fill is solid, whereas the library's
		/// gradient fills blend the first colour into the second.
		/// </summary>
		internal GraphicsCommand CreateGraphicsCommand(ZPlaneRectangle bounds, Color color, Color color2) {
			return new SolidRectangleGraphicsCommand(bounds, color);
		}
	}

	public class RectangleFillStyle : ChartElement {
		private FillMode fillMode;
		private readonly FillOptions options = new FillOptions();
		public RectangleFillStyle(ChartElement owner) : base(owner) {
		}
		public FillMode FillMode { get { return fillMode; } set { Changing(); fillMode = value; Changed(); } }
		public FillOptions Options { get { return options; } }
		protected internal override bool ShouldSerialize() {
			return fillMode != FillMode.Empty;
		}
		public override void Assign(ChartElement obj) {
			RectangleFillStyle style = obj as RectangleFillStyle;
			if(style != null)
				fillMode = style.fillMode;
		}
		protected override ChartElement CreateObjectForClone() {
			return new RectangleFillStyle(null);
		}
	}

	public class Shadow : ChartElement {
		private bool visible;
		private int size = 2;
		private Color color = Color.FromArgb(128, Color.Black);
		public Shadow(ChartElement owner) : base(owner) {
		}
		public bool Visible { get { return visible; } set { Changing(); visible = value; Changed(); } }
		public int Size { get { return size; } set { Changing(); size = value; Changed(); } }
		public Color Color { get { return color; } set { Changing(); color = value; Changed(); } }
		/// <summary>A visible shadow takes its size from the width and the height.</summary>
		internal Size DecreaseSize(Size bounds) {
			return visible ? new Size(bounds.Width - size, bounds.Height - size) : bounds;
		}
		internal GraphicsCommand CreateGraphicsCommand(ZPlaneRectangle bounds) {
			if(!visible)
				return null;
			return new SolidRectangleGraphicsCommand(new ZPlaneRectangle(new DiagramPoint(bounds.Location.X + size, bounds.Location.Y + size), bounds.Width, bounds.Height), color);
		}
		protected internal override bool ShouldSerialize() {
			return visible || size != 2 || color != Color.FromArgb(128, Color.Black);
		}
		public override void Assign(ChartElement obj) {
			Shadow shadow = obj as Shadow;
			if(shadow == null)
				return;
			visible = shadow.visible;
			size = shadow.size;
			color = shadow.color;
		}
		protected override ChartElement CreateObjectForClone() {
			return new Shadow(null);
		}
	}

	public class BackgroundImage : ChartElement {
		private Image image;
		public BackgroundImage(ChartElement owner) : base(owner) {
		}
		public Image Image { get { return image; } set { Changing(); image = value; Changed(); } }
		/// <summary>The back colour, then the image stretched over the bounds.</summary>
		internal GraphicsCommand CreateGraphicsCommand(ZPlaneRectangle bounds, Color backColor) {
			GraphicsCommand command = new SolidRectangleGraphicsCommand(bounds, backColor);
			command.AddChildCommand(new ImageGraphicsCommand(bounds, image));
			return command;
		}
		protected internal override bool ShouldSerialize() {
			return image != null;
		}
		public override void Assign(ChartElement obj) {
			BackgroundImage backImage = obj as BackgroundImage;
			if(backImage != null)
				image = backImage.image;
		}
		protected override ChartElement CreateObjectForClone() {
			return new BackgroundImage(null);
		}
	}

	public class SeriesViewBase {
	}

	/// <summary>
	/// The library's Series also carries a name, points and a chosen view type; this one holds only
	/// a bare view, so no data reaches the diagram.
	/// </summary>
	public class Series {
		private readonly SeriesViewBase view = new SeriesViewBase();
		public SeriesViewBase View {
			get { return view; }
		}
	}
}
