/*
 * Models a chart diagram with an X and a Y axis, a rotation flag, a border, a background fill or
 * image and a shadow, and turns them into a tree of graphics commands. Layout happens in
 * CalculateViewData: axis grid data and label extents give initial mapping bounds, then a loop
 * rebuilds the coordinate calculator, axis views and series labels and shrinks the bounds until
 * nothing asks for more correction. CreateGraphicsCommand then builds drawing commands from that
 * view data, and CalculateSeriesLayout positions the series with the same coordinate calculator.
 * Setters bracket changes with Changing and Changed, and BeginInit and EndInit toggle a flag that
 * Loading reports.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web.UI;
using DevExpress.XtraCharts.Native;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Globalization;

namespace DevExpress.XtraCharts {
	[TypeConverter(typeof(XYDiagram.TypeConverter))]
	[DesignerSerializer("DevExpress.XtraCharts.Design.ChartItemSerializer,DevExpress.XtraCharts.v6.2", "System.ComponentModel.Design.Serialization.CodeDomSerializer")]
	public class XYDiagram : Diagram, IXYDiagram, ISupportInitialize {
		/// <summary>
		/// Lets designer code serialization describe the diagram as a call to its parameterless
		/// constructor. The descriptor is created with isComplete false, so the serializer must
		/// still write the non-default member values after construction.
		/// </summary>
		internal class TypeConverter : System.ComponentModel.TypeConverter {
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
				return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
			}
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
				if (destinationType == typeof(InstanceDescriptor)) {
					// An empty Type array selects the public parameterless constructor declared
					// below.
					ConstructorInfo info = typeof(XYDiagram).GetConstructor(new Type[] { });
					return new InstanceDescriptor(info, null, false);
				}
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}
		/// <summary>
		/// Both axes are created in the constructor and set to null only in Dispose, so the other
		/// members can use them without null checks until then.
		/// </summary>
		AxisX axisX;
		AxisY axisY;
		bool rotated;
		RectangleFillStyle fillStyle = null;
		Color backColor = Color.Empty;
		Shadow shadow = null;
		BackgroundImage backImage = null;
		private bool loading = false;
		/// <summary>
		/// Resolved again on every read, so the Actual* properties below follow the current
		/// appearance whenever the diagram's own value is unset.
		/// </summary>
		XYDiagramAppearance Appearance { get { return CommonUtils.GetActualAppearance(this).XYDiagramAppearance; } }
		/// <summary>
		/// Color.Empty means "not set": with BackColor left empty, the background is drawn in the
		/// appearance's back color.
		/// </summary>
		internal Color ActualBackColor { get { return this.backColor != Color.Empty ? this.backColor : Appearance.BackColor; } }
		internal Color ActualBorderColor { get { return this.borderColor != Color.Empty ? this.borderColor : Appearance.BorderColor; } }
		/// <summary>
		/// A fill style whose FillMode is Empty falls back to the appearance's fill style, in the
		/// same way the colors fall back.
		/// </summary>
		internal RectangleFillStyle ActualFillStyle { get { return fillStyle.FillMode != FillMode.Empty ? fillStyle : Appearance.FillStyle; } }
		bool borderVisible = true;
		[
		RefreshProperties(RefreshProperties.All),
		Description("Gets or sets the diagram's border color."),
		Category("Appearance"),
		]
		public Color BorderColor {
			get { return borderColor; }
			set {
				// Changing must run before the field is written and Changed after it. Unlike
				// Rotated, this setter raises both even when the new color equals the old one.
				Changing();
				borderColor = value;
				Changed();
			}
		}
		Color borderColor = Color.Empty;
		[
		Category("Appearance"),
		RefreshProperties(RefreshProperties.All),
		DefaultValue(true),
		Description("Gets or sets whether the diagram's border is visible.")
		]
		public bool BorderVisible {
			get { return borderVisible; }
			set {
				Changing();
				borderVisible = value;
				Changed();
			}
		}
		[
		Description("Gets the X Axis."),
		Category("Elements"),
		TypeConverter(typeof(ExpandableObjectConverter)),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public AxisX AxisX { get { return axisX; } }
		[
		Category("Elements"),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		,
		PersistenceModeAttribute(PersistenceMode.InnerProperty),
		Description("Gets the Y Axis.")
		]
		public AxisY AxisY { get { return axisY; } }
		[
		Category("Behavior"),
		Description("Gets or sets whether the diagram is rotated."),
		RefreshProperties(RefreshProperties.All)
		]
		public virtual bool Rotated {
			get { return rotated; }
			set {
				// Change notifications are raised only when the value really differs.
				if (value != rotated) {
					Changing();
					rotated = value;
					Changed();
				}
			}
		}
		[
		PersistenceModeAttribute(PersistenceMode.InnerProperty),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("Gets the diagram's background fill style."),
		Category("Appearance")
		]
		public RectangleFillStyle FillStyle { get { return fillStyle; } }
		[
		Description("Gets or sets the diagram's background color."),
		Category("Appearance"),
		RefreshProperties(RefreshProperties.All)
		]
		public Color BackColor {
			get { return backColor; }
			set {
				Changing();
				backColor = value;
				Changed();
			}
		}
		[
		PersistenceMode(PersistenceMode.InnerProperty),
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("Gets the diagram's shadow settings."),
		Category("Appearance")
		]
		public Shadow Shadow { get { return shadow; } }
		[
		TypeConverter(typeof(ExpandableObjectConverter)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		Description("Gets the background image settings."),
		Category("Appearance")
		]
		public BackgroundImage BackImage { get { return backImage; } }
		/// <summary>
		/// True between BeginInit and EndInit, or whenever the base class reports loading.
		/// </summary>
		protected internal override bool Loading { get { return loading || base.Loading; } }
		/// <summary>
		/// Subclasses can override this to start out rotated. The constructor and
		/// ShouldSerializeRotated both read it, so only a deviation from that default is persisted.
		/// </summary>
		protected virtual bool DefaultRotatedValue { get { return false; } }
		public XYDiagram() {
			this.axisX = new AxisX(this);
			this.axisY = new AxisY(this);
			this.fillStyle = new RectangleFillStyle(this);
			this.shadow = new Shadow(this);
			this.backImage = new BackgroundImage(this);
			// Writes the field directly, so constructing a diagram raises no change notification.
			// The virtual getter runs before any derived constructor body.
			this.rotated = DefaultRotatedValue;
		}
		#region SerializationSupport
		AxisBase IXYDiagram.AxisX { get { return axisX; } }
		AxisBase IXYDiagram.AxisY { get { return axisY; } }
		/// <summary>
		/// A single boolean rather than a counter, so nested BeginInit calls are all ended by the
		/// first EndInit.
		/// </summary>
		void System.ComponentModel.ISupportInitialize.BeginInit() {
			loading = true;
		}
		void System.ComponentModel.ISupportInitialize.EndInit() {
			loading = false;
		}
		/// <summary>
		/// These methods follow the designer's ShouldSerialize naming pattern. A property is
		/// written only when it is not at its default: a non-empty color, a hidden border or a
		/// non-default rotation.
		/// </summary>
		bool ShouldSerializeBorderColor() { return !borderColor.IsEmpty; }
		bool ShouldSerializeBorderVisible() { return borderVisible == false; }
		bool ShouldSerializeRotated() { return rotated != DefaultRotatedValue; }
		bool ShouldSerializeBackColor() { return !backColor.IsEmpty; }
		#endregion
		/// <summary>
		/// True if the base, any own property or any owned sub-object (axes, fill, shadow, back
		/// image) holds non-default state, so one changed axis setting is enough to persist the
		/// whole diagram.
		/// </summary>
		protected internal override bool ShouldSerialize() {
			return base.ShouldSerialize() || ShouldSerializeBorderColor() || ShouldSerializeBorderVisible() || ShouldSerializeRotated() ||
				ShouldSerializeBackColor() || axisX.ShouldSerialize() || axisY.ShouldSerialize() ||
				fillStyle.ShouldSerialize() || shadow.ShouldSerialize() || backImage.ShouldSerialize();
		}
		/// <summary>
		/// Moves a screen point along the X axis's direction. Example: not rotated and not
		/// reversed, (10,20) with offset 5 becomes (15,20). Rotated and not reversed, it becomes
		/// (10,15), because the X axis then runs vertically and a smaller Y is higher on screen.
		/// </summary>
		internal Point ApplyOffset(Point point, int offset) {
			if (rotated)
				point.Y += AxisX.Reverse ? offset : -offset;
			else
				point.X += AxisX.Reverse ? -offset : offset;
			return point;
		}
		/// <summary>
		/// Maps an angle in radians from diagram orientation to screen orientation. Example:
		/// rotated with no reversal, 0 becomes π/2. Not rotated with only X reversed, π/6 becomes
		/// 5π/6, mirrored across the vertical. Reversing Y negates the angle.
		/// </summary>
		internal double CorrectAngle(double angle) {
			if (rotated) {
				angle = Math.PI / 2 - angle;
				if (AxisX.Reverse)
					angle = -angle;
				if (AxisY.Reverse)
					angle = Math.PI - angle;
			}
			else {
				if (AxisX.Reverse)
					angle = Math.PI - angle;
				if (AxisY.Reverse)
					angle = -angle;
			}
			return angle;
		}
		/// <summary>
		/// Returns margins in the order {left, right, top, bottom}, as CalcInitialMappingBounds
		/// consumes them. The side where an axis sits gets that axis's size, and every other side
		/// gets 10 pixels. Example: not rotated, no reversal, both axes at Min, Y size 40 and X
		/// size 30 gives {40, 10, 10, 30}.
		/// </summary>
		private int[] CalcIndents(int axisXSize, int axisYSize) {
			int[] indents = new int[4];
			// When rotated, the X axis lies on the left or right and the Y axis on the top or
			// bottom. Reversing the perpendicular axis swaps which side Min and Max land on.
			if (rotated) {
				if (axisY.Reverse) {
					indents[0] = axisX.Position == AxisPosition.Max ? axisXSize : 10;
					indents[1] = axisX.Position == AxisPosition.Min ? axisXSize : 10;
				}
				else {
					indents[0] = axisX.Position == AxisPosition.Min ? axisXSize : 10;
					indents[1] = axisX.Position == AxisPosition.Max ? axisXSize : 10;
				}
				if (axisX.Reverse) {
					indents[2] = axisY.Position == AxisPosition.Min ? axisYSize : 10;
					indents[3] = axisY.Position == AxisPosition.Max ? axisYSize : 10;
				}
				else {
					indents[2] = axisY.Position == AxisPosition.Max ? axisYSize : 10;
					indents[3] = axisY.Position == AxisPosition.Min ? axisYSize : 10;
				}
			}
			else {
				if (axisX.Reverse) {
					indents[0] = axisY.Position == AxisPosition.Max ? axisYSize : 10;
					indents[1] = axisY.Position == AxisPosition.Min ? axisYSize : 10;
				}
				else {
					indents[0] = axisY.Position == AxisPosition.Min ? axisYSize : 10;
					indents[1] = axisY.Position == AxisPosition.Max ? axisYSize : 10;
				}
				if (axisY.Reverse) {
					indents[2] = axisX.Position == AxisPosition.Min ? axisXSize : 10;
					indents[3] = axisX.Position == AxisPosition.Max ? axisXSize : 10;
				}
				else {
					indents[2] = axisX.Position == AxisPosition.Max ? axisXSize : 10;
					indents[3] = axisX.Position == AxisPosition.Min ? axisXSize : 10;
				}
			}
			return indents;
		}
		Rectangle CalcInitialMappingBounds(INativeGraphics gr, int labelExtentX, int labelExtentY, 
			Rectangle diagramBounds) {
			// CalcExtent turns each axis's overall label extent into the full thickness the axis
			// needs on its side.
			int[] indents = CalcIndents(axisX.CalcExtent(gr, labelExtentX), axisY.CalcExtent(gr, labelExtentY));
			Rectangle mappingBounds = diagramBounds;
			mappingBounds.X += indents[0];
			// Width and height can become zero or negative on a small diagram. CalculateViewData
			// rejects such bounds through CheckRectangle.
			mappingBounds.Width -= indents[0] + indents[1];
			mappingBounds.Y += indents[2];
			mappingBounds.Height -= indents[2] + indents[3];
			// The shadow's DecreaseSize shrinks the plot area to leave room for the shadow.
			return new Rectangle(mappingBounds.Location, shadow.DecreaseSize(mappingBounds.Size));
		}
		protected internal override INativeGraphics CreateNativeGraphics(Graphics gr, IntPtr hDC, Size size) {
			return new GdiPlusGraphics(gr);
		}
		protected internal override SeriesViewData CalculateSeriesViewData(SeriesViewBase view) {
			return new XYDiagramSeriesViewData(view);
		}
		/// <summary>
		/// Returns null when there are no series, when the diagram is too small after a 3-pixel
		/// inset, or when a corrected mapping area stops being a valid rectangle.
		/// </summary>
		protected internal override DiagramViewData CalculateViewData(INativeGraphics gr, Rectangle chartBounds, Rectangle diagramBounds,
			SeriesViewData[] seriesViewData){
			if (seriesViewData.Length == 0)
				return null;
			// This inset rectangle is the limit that axes and series labels are checked against on
			// every pass of the loop below.
			Rectangle correctedDiagramBounds = GraphicUtils.InflateRect(diagramBounds, -3, -3);
			if (!GraphicUtils.CheckRectangle(correctedDiagramBounds))
				return null;
			// Grid data is computed once from the full diagram bounds and reused on every pass.
			// Only the view data that depends on the mapping bounds is recalculated.
			AxisGridData axisXGridData = axisX.CreateGridData(gr, diagramBounds);
			AxisGridData axisYGridData = axisY.CreateGridData(gr, diagramBounds);
			Rectangle initialMappingBounds = CalcInitialMappingBounds(gr,
				axisXGridData.LabelItemsStorage.OverallExtent, axisYGridData.LabelItemsStorage.OverallExtent, diagramBounds);
			Rectangle mappingBounds = Rectangle.Empty;
			RectangleCorrection correction = null;
			AxisViewData axisXViewData = null;
			AxisViewData axisYViewData = null;
			XYDiagramCoordsCalculator coordsCalculator;
			// Each pass starts again from the initial bounds with the accumulated correction
			// applied. It then rebuilds the coordinate calculator, the axis views and the series
			// labels, and lets each report how far it spills out of correctedDiagramBounds. The
			// loop ends when nothing reports a spill, or returns null once the bounds collapse.
			while (true) {
				mappingBounds = initialMappingBounds;
				if (correction != null)
					mappingBounds = correction.Correct(mappingBounds);
				if (!GraphicUtils.CheckRectangle(mappingBounds))
					return null;
				coordsCalculator = new XYDiagramCoordsCalculator(this, mappingBounds);
				axisXViewData = axisX.CalculateViewData(gr, coordsCalculator, axisXGridData);
				axisYViewData = axisY.CalculateViewData(gr, coordsCalculator, axisYGridData);
				RectangleCorrection currentCorrection = new RectangleCorrection(correctedDiagramBounds);
				axisX.CalculateDiagramBoundsCorrection(currentCorrection, axisXViewData);
				axisY.CalculateDiagramBoundsCorrection(currentCorrection, axisYViewData);
				foreach (SeriesViewData data in seriesViewData) {
					// This cast requires every entry to come from CalculateSeriesViewData above;
					// any other type throws InvalidCastException.
					XYDiagramSeriesViewData xyData = (XYDiagramSeriesViewData)data;
					xyData.CalculateSeriesLabelsViewData(gr, coordsCalculator);
					xyData.CalculateDiagramBoundsCorrection(currentCorrection);
				}
				if (!currentCorrection.MustCorrect)
					break;
				// Corrections add up across passes rather than replacing each other, so space
				// reclaimed in an earlier pass is kept.
				correction = RectangleCorrection.Combine(correction, currentCorrection);
			}
			// The calculator and axis views come from the last pass, which is the one that needed
			// no further correction.
			return new XYDiagramViewData(diagramBounds, coordsCalculator, axisXViewData, axisYViewData);
		}
		GraphicsCommand CreateHitTestingGraphicsCommand(Rectangle mappingBounds) {
			return new HitTestingGraphicsCommand(Chart.HitTestController, this, mappingBounds);
		}
		/// <summary>
		/// Returns null when neither axis is interlaced. Otherwise it holds the interlaced areas of
		/// both axes, X first.
		/// </summary>
		GraphicsCommand CreateInterlacedAreasCommand(XYDiagramViewData viewData) {
			if (!AxisX.Interlaced && !AxisY.Interlaced)
				return null;
			GraphicsCommand command = new ContainerGraphicsCommand();
			command.AddChildCommand(AxisX.CreateInterlacedAreasCommand(viewData.CoordsCalculator, viewData.AxisXViewData));
			command.AddChildCommand(AxisY.CreateInterlacedAreasCommand(viewData.CoordsCalculator, viewData.AxisYViewData));
			return command;
		}
		GraphicsCommand CreateStripsCommand(XYDiagramCoordsCalculator coordsCalculator) {
			if (AxisX.Strips.Count == 0 && AxisY.Strips.Count == 0)
				return null;
			GraphicsCommand command = new ContainerGraphicsCommand();
			command.AddChildCommand(AxisX.CreateStripsCommand(coordsCalculator));
			command.AddChildCommand(AxisY.CreateStripsCommand(coordsCalculator));
			return command;
		}
		/// <summary>
		/// Adds the minor grid lines of both axes before any major lines. An axis without view data
		/// is skipped.
		/// </summary>
		GraphicsCommand CreateGridLinesCommand(XYDiagramViewData viewData) {
			if (viewData.AxisXViewData == null && viewData.AxisYViewData == null)
				return null;
			XYDiagramCoordsCalculator coordsCalculator = viewData.CoordsCalculator;
			GraphicsCommand command = new ContainerGraphicsCommand();
			AxisGridData axisXGridData = viewData.AxisXViewData == null ? null : viewData.AxisXViewData.GridData;
			AxisGridData axisYGridData = viewData.AxisYViewData == null ? null : viewData.AxisYViewData.GridData;
			if (axisXGridData != null)
				command.AddChildCommand(AxisX.GridLines.CreateMinorContentGraphicsCommand(coordsCalculator, axisXGridData.GetMinorValues(), Appearance.AxisAppearance.GridLinesAppearance));
			if (axisYGridData != null)
				command.AddChildCommand(AxisY.GridLines.CreateMinorContentGraphicsCommand(coordsCalculator, axisYGridData.GetMinorValues(), Appearance.AxisAppearance.GridLinesAppearance));
			if (axisXGridData != null)
				command.AddChildCommand(AxisX.GridLines.CreateGraphicsCommand(coordsCalculator, axisXGridData.Values, Appearance.AxisAppearance.GridLinesAppearance));
			if (axisYGridData != null)
				command.AddChildCommand(AxisY.GridLines.CreateGraphicsCommand(coordsCalculator, axisYGridData.Values, Appearance.AxisAppearance.GridLinesAppearance));
			return command;
		}
		/// <summary>
		/// Constant lines that both axes mark as drawn behind the series, X axis lines first.
		/// Returns null when there are none.
		/// </summary>
		GraphicsCommand CreateBehindConstantLinesCommand(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator) {
			ConstantLine[] axisXConstantLines = AxisX.GetBehindConstantLines();
			ConstantLine[] axisYConstantLines = AxisY.GetBehindConstantLines();
			if (axisXConstantLines.Length == 0 && axisYConstantLines.Length == 0)
				return null;
			GraphicsCommand command = new ContainerGraphicsCommand();
			foreach (ConstantLine constantLine in axisXConstantLines)
				command.AddChildCommand(constantLine.CreateGraphicsCommand(gr, coordsCalculator));
			foreach (ConstantLine constantLine in axisYConstantLines)
				command.AddChildCommand(constantLine.CreateGraphicsCommand(gr, coordsCalculator));
			return command;
		}
		GraphicsCommand CreateFrontConstantLinesCommand(INativeGraphics gr, XYDiagramCoordsCalculator coordsCalculator) {
			ConstantLine[] axisXConstantLines = AxisX.GetFrontConstantLines();
			ConstantLine[] axisYConstantLines = AxisY.GetFrontConstantLines();
			if (axisXConstantLines.Length == 0 && axisYConstantLines.Length == 0)
				return null;
			GraphicsCommand command = new ContainerGraphicsCommand();
			foreach (ConstantLine constantLine in axisXConstantLines)
				command.AddChildCommand(constantLine.CreateGraphicsCommand(gr, coordsCalculator));
			foreach (ConstantLine constantLine in axisYConstantLines)
				command.AddChildCommand(constantLine.CreateGraphicsCommand(gr, coordsCalculator));
			return command;
		}
		/// <summary>
		/// Children are added in this order: interlaced areas, strips, grid lines, behind constant
		/// lines, series shadows, series, and front constant lines.
		/// </summary>
		GraphicsCommand CreateContentGraphicsCommand(INativeGraphics gr, XYDiagramViewData viewData, SeriesViewData[] seriesViewData) {
			XYDiagramCoordsCalculator coordsCalculator = viewData.CoordsCalculator;
			GraphicsCommand command = new ContainerGraphicsCommand();
			command.AddChildCommand(CreateInterlacedAreasCommand(viewData));
			command.AddChildCommand(CreateStripsCommand(coordsCalculator));
			command.AddChildCommand(CreateGridLinesCommand(viewData));
			command.AddChildCommand(CreateBehindConstantLinesCommand(gr, coordsCalculator));
			command.AddChildCommand(CreateSeriesShadowGraphicsCommand(seriesViewData));
			command.AddChildCommand(CreateSeriesGraphicsCommand(seriesViewData));
			command.AddChildCommand(CreateFrontConstantLinesCommand(gr, coordsCalculator));
			return command;
		}
		/// <summary>
		/// Every series' label connectors are added before any series' labels, so each label comes
		/// after all connectors in the command list.
		/// </summary>
		GraphicsCommand CreateSeriesLabelGraphicsCommand(SeriesViewData[] seriesViewData) {
			GraphicsCommand command = new ContainerGraphicsCommand();
			foreach (SeriesViewData data in seriesViewData)
				command.AddChildCommand(data.CreateSeriesLabelConnectorGraphicsCommand());
			foreach (SeriesViewData data in seriesViewData)
				command.AddChildCommand(data.CreateSeriesLabelGraphicsCommand());
			return command;
		}
		/// <summary>
		/// Writes the field without Changing or Changed, unlike the Rotated setter.
		/// </summary>
		protected void SetRotated(bool rotated) {
			this.rotated = rotated;
		}
		protected internal override void CalculateSeriesLayout(INativeGraphics gr, DiagramViewData viewData, SeriesViewData[] seriesViewData) {
			XYDiagramViewData xyViewData = viewData as XYDiagramViewData;
			// Does nothing for view data of another type, including the null that
			// CalculateViewData returns when there is nothing to lay out.
			if (xyViewData == null)
				return;
			foreach (SeriesViewData data in seriesViewData) {
				XYDiagramSeriesViewData xyData = (XYDiagramSeriesViewData)data;
				xyData.CalculateLayout(xyViewData.CoordsCalculator);
			}
		}
		protected internal override GraphicsCommand CreateGraphicsCommand(INativeGraphics gr, DiagramViewData viewData, SeriesViewData[] seriesViewData) {
			XYDiagramViewData xyViewData = viewData as XYDiagramViewData;
			if (xyViewData == null)
				return null;
			Rectangle mappingBounds = xyViewData.MappingBounds;
			// The rectangle is converted once to a Z-plane rectangle, which the shadow, background
			// and clipping commands take.
			ZPlaneRectangle mappingBounds2D = (ZPlaneRectangle)mappingBounds;
			GraphicsCommand command = new ContainerGraphicsCommand();
			command.AddChildCommand(CreateHitTestingGraphicsCommand(mappingBounds));
			command.AddChildCommand(Shadow.CreateGraphicsCommand(mappingBounds2D));
			// The background image is used only when one is set and holds an image. Otherwise the
			// actual fill style paints the area in the actual back color.
			command.AddChildCommand((BackImage == null || BackImage.Image == null) ? ActualFillStyle.Options.CreateGraphicsCommand(mappingBounds2D, ActualBackColor, Color.Empty) : BackImage.CreateGraphicsCommand(mappingBounds2D, ActualBackColor));
			// Only the plot content is clipped to the mapping bounds. The border, axes and series
			// labels are added outside the clip, so they can extend past it.
			ClippingGraphicsCommand clippingCommand = new ClippingGraphicsCommand(mappingBounds2D);
			clippingCommand.AddChildCommand(CreateContentGraphicsCommand(gr, xyViewData, seriesViewData));
			command.AddChildCommand(clippingCommand);
			HitTestState state = ((IHitTest)this).State;
			// 1 pixel when the border is visible, plus 1 when the hit-test state is not normal.
			// Example: a hidden border in a non-normal state is still drawn 1 pixel wide, and a
			// visible one is drawn 2 pixels wide.
			int borderThickness = BorderVisible ? 1 : 0;
			if (!state.Normal)
				borderThickness++;
			if (borderThickness > 0) {
				int borderThicknessFirst = ThicknessUtils.HalfFirst(borderThickness, null);
				int borderThicknessSecond = ThicknessUtils.HalfSecond(borderThickness, null);
				int borderLeft = mappingBounds.Left - borderThicknessFirst;
				int borderRight = mappingBounds.Right - borderThicknessSecond + 1;
				int borderTop = mappingBounds.Top - borderThicknessFirst;
				int borderBottom = mappingBounds.Bottom - borderThicknessSecond + 1;
				// The horizontal strips are widened by the border on both sides so that they cover
				// the corners. The vertical strips span only the mapping height between them.
				Size hBorderSize = new Size(mappingBounds.Width + borderThicknessFirst * 2 + 1, borderThickness);
				Size vBorderSize = new Size(borderThickness, mappingBounds.Height);
				// The actual border color is passed through GetColor together with the hit-test
				// state before drawing.
				Color color = GraphicUtils.GetColor(ActualBorderColor, state);
				command.AddChildCommand(new SolidRectangleGraphicsCommand(new ZPlaneRectangle(new DiagramPoint(borderLeft, borderTop), hBorderSize.Width, hBorderSize.Height), color));
				command.AddChildCommand(new SolidRectangleGraphicsCommand(new ZPlaneRectangle(new DiagramPoint(borderLeft, borderBottom), hBorderSize.Width, hBorderSize.Height), color));
				command.AddChildCommand(new SolidRectangleGraphicsCommand(new ZPlaneRectangle(new DiagramPoint(borderLeft, mappingBounds.Top), vBorderSize.Width, vBorderSize.Height), color));
				command.AddChildCommand(new SolidRectangleGraphicsCommand(new ZPlaneRectangle(new DiagramPoint(borderRight, mappingBounds.Top), vBorderSize.Width, vBorderSize.Height), color));
			}
			// Each axis is drawn only if CalculateViewData produced view data for it.
			if (xyViewData.AxisXViewData != null) {
				command.AddChildCommand(AxisX.CreateGraphicsCommand(gr, xyViewData.CoordsCalculator, xyViewData.AxisXViewData.GridData));
			}
			if (xyViewData.AxisYViewData != null) {
				command.AddChildCommand(AxisY.CreateGraphicsCommand(gr, xyViewData.CoordsCalculator, xyViewData.AxisYViewData.GridData));
			}
			command.AddChildCommand(CreateSeriesLabelGraphicsCommand(seriesViewData));
			return command;
		}
		/// <summary>
		/// True for either axis itself or for any element either axis reports containing.
		/// </summary>
		protected internal override bool Contains(object obj) {
			return obj == axisX || obj == axisY || axisX.Contains(obj) || axisY.Contains(obj);
		}
		protected internal override void UpdateRanges(Series[] actualSeries) {
			Axis.UpdateAxisRanges(axisX, axisY, actualSeries);
		}
		/// <summary>
		/// Legend entries are ordered as X constant lines, Y constant lines, X strips, then Y
		/// strips.
		/// </summary>
		protected internal override ILegendItem[] GetLegendItems() {
			ArrayList legendItems = new ArrayList();
			legendItems.AddRange(axisX.ConstantLines.GetLegendItems());
			legendItems.AddRange(axisY.ConstantLines.GetLegendItems());
			legendItems.AddRange(axisX.Strips.GetLegendItems());
			legendItems.AddRange(axisY.Strips.GetLegendItems());
			return (ILegendItem[])legendItems.ToArray(typeof(ILegendItem));
		}
		#region ICloneable
		/// <summary>
		/// Returns a new diagram with default axes and styles.
		/// </summary>
		protected override ChartElement CreateObjectForClone() {
			return new XYDiagram();
		}
		#endregion
		protected override void Dispose(bool disposing) {
			// Each owned object is disposed and its field nulled, and the IsDisposed check stops a
			// second Dispose from repeating the work.
			if (disposing && !IsDisposed) {
				if (fillStyle != null) {
					fillStyle.Dispose();
					fillStyle = null;
				}
				if (backImage != null) {
					backImage.Dispose();
					backImage = null;
				}
				if (axisX != null) {
					axisX.Dispose();
					axisX = null;
				}
				if (axisY != null) {
					axisY.Dispose();
					axisY = null;
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Returns right after base.Assign when obj is not an XYDiagram. Otherwise it copies fields
		/// without Changing or Changed. The axes, fill style, shadow and back image are assigned in
		/// place, so this diagram keeps its own instances.
		/// </summary>
		public override void Assign(ChartElement obj) {
			base.Assign(obj);
			XYDiagram diagram = obj as XYDiagram;
			if (diagram == null)
				return;
			borderColor = diagram.borderColor;
			borderVisible = diagram.borderVisible;
			axisX.Assign(diagram.axisX);
			axisY.Assign(diagram.axisY);
			rotated = diagram.rotated;
			fillStyle.Assign(diagram.fillStyle);
			backColor = diagram.backColor;
			shadow.Assign(diagram.shadow);
			backImage.Assign(diagram.backImage);
		}
	}
}
