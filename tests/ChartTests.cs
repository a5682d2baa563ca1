/*
 * Checks XYDiagram through the Chart class: the pixel bounds of what it draws, change events,
 * designer serialization, copying, legend items, disposal and the licence check. Draw paints a
 * diagram into a white bitmap via Chart.Draw, and BoundsOf finds where a colour landed, so layout
 * assertions are in pixels of a 400 × 300 image. RedOnBlue gives a red frame around a blue fill,
 * so each can be located separately.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using DevExpress.Utils.About;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;
using Xunit;

namespace Tests {
	public class ChartTests {
		/// <summary>Reaches the members that the chart itself calls.</summary>
		class ReachableDiagram : XYDiagram {
			public ILegendItem[] LegendItems() { return GetLegendItems(); }
			public bool Has(object obj) { return Contains(obj); }
		}

		/// <summary>Draws the diagram through the stand-in chart, as the renderer would.</summary>
		static Bitmap Draw(XYDiagram diagram, int width = 400, int height = 300, int series = 1) {
			Chart chart = new Chart(diagram);
			for(int i = 0; i < series; i++)
				chart.Series.Add(new Series());
			// Cleared to white first, so any red, blue or lime pixel found later was drawn by the
			// diagram.
			Bitmap bitmap = new Bitmap(width, height);
			using(Graphics graphics = Graphics.FromImage(bitmap)) {
				graphics.Clear(Color.White);
				chart.Draw(graphics, new Rectangle(0, 0, width, height));
			}
			return bitmap;
		}

		/// <summary>The smallest rectangle holding every pixel of the colour, or Empty.</summary>
		static Rectangle BoundsOf(Bitmap bitmap, Color color) {
			// Starts inverted, so the first match sets all four; if right is still −1 after the
			// scan, the colour never occurs.
			int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
			for(int x = 0; x < bitmap.Width; x++)
				for(int y = 0; y < bitmap.Height; y++)
					if(bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) {
						left = Math.Min(left, x); top = Math.Min(top, y);
						right = Math.Max(right, x); bottom = Math.Max(bottom, y);
					}
			// FromLTRB treats right and bottom as exclusive, hence the + 1: a single match at (5,
			// 7) gives a 1 × 1 rectangle at (5, 7).
			return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		static XYDiagram RedOnBlue() {
			return new XYDiagram { BorderColor = Color.Red, BackColor = Color.Blue };
		}

		[Fact]
		public void ThePlotAreaLeavesEachAxisItsExtentAndIsFramed() {
			// Axis extent: thickness 1 + tickmarks 5 + labels 20; sides without an axis get 10.
			Bitmap plain = Draw(RedOnBlue());
			// The frame spans columns 26 to 390 and rows 10 to 274: 400 − 10, and 300 − 26 for the
			// bottom axis.
			Assert.Equal(Rectangle.FromLTRB(26, 10, 391, 275), BoundsOf(plain, Color.Red));
			Assert.Equal(Rectangle.FromLTRB(27, 11, 390, 274), BoundsOf(plain, Color.Blue));

			XYDiagram reversed = RedOnBlue();
			reversed.AxisX.Reverse = true;
			reversed.AxisY.LabelExtent = 40;
			// Reversing AxisX moves AxisY to the right: its extent 1 + 5 + 40 = 46 leaves 400 − 46
			// = 354 as the last frame column, and the left side falls back to 10.
			Assert.Equal(Rectangle.FromLTRB(10, 10, 355, 275), BoundsOf(Draw(reversed), Color.Red));

			XYDiagram rotated = RedOnBlue();
			rotated.Rotated = true;
			rotated.AxisX.Position = AxisPosition.Max;
			rotated.AxisY.Reverse = true;
			// Rotated, the upright X axis at Position Max lands on the left while AxisY is
			// reversed; un-reversing AxisY sends it right, ending the frame at 400 − 26 = 374.
			Assert.Equal(Rectangle.FromLTRB(26, 10, 391, 275), BoundsOf(Draw(rotated), Color.Red));
			rotated.AxisY.Reverse = false;
			Assert.Equal(Rectangle.FromLTRB(10, 10, 375, 275), BoundsOf(Draw(rotated), Color.Red));

			XYDiagram shadowed = RedOnBlue();
			shadowed.Shadow.Visible = true;
			shadowed.Shadow.Size = 4;
			shadowed.Shadow.Color = Color.Lime;
			// A 4-pixel shadow takes 4 from the width and the height (last column 390 − 4 = 386,
			// last row 274 − 4 = 270) and shows as lime beyond the frame at column 388.
			Assert.Equal(Rectangle.FromLTRB(26, 10, 387, 271), BoundsOf(Draw(shadowed), Color.Red));
			Assert.Equal(Color.Lime.ToArgb(), Draw(shadowed).GetPixel(388, 100).ToArgb());

			XYDiagram hidden = RedOnBlue();
			hidden.BorderVisible = false;
			// Without the frame, the fill runs from (26, 10) to column 389 and row 273, one short
			// of where the right and bottom frame lines were.
			Assert.Equal(Rectangle.FromLTRB(26, 10, 390, 274), BoundsOf(Draw(hidden), Color.Blue));
			Assert.Equal(Rectangle.Empty, BoundsOf(Draw(hidden), Color.Red));

			// Nothing is drawn without series or in bounds too small.
			Assert.Equal(Rectangle.Empty, BoundsOf(Draw(RedOnBlue(), series: 0), Color.Blue));
			// In 6 × 6 bounds, the 26-pixel axis extents alone exceed the width and the height.
			Assert.Equal(Rectangle.Empty, BoundsOf(Draw(RedOnBlue(), 6, 6), Color.Blue));
		}

		[Fact]
		public void EditingRaisesChangesAndTheDesignerSeesOnlyWhatDiffers() {
			ReachableDiagram diagram = new ReachableDiagram();
			Chart chart = new Chart(diagram);
			int changing = 0, changed = 0;
			chart.ElementChanging += (sender, e) => changing++;
			chart.ElementChanged += (sender, e) => changed++;
			// Setting Rotated to the value it already has raises no Changing event.
			diagram.Rotated = false;
			Assert.Equal(0, changing);
			diagram.Rotated = true;
			diagram.BorderColor = Color.Red;
			// Each real change passes up through the diagram's owner, the chart, as one
			// ElementChanging and one ElementChanged.
			Assert.Equal(2, changing);
			Assert.Equal(2, changed);
			((ISupportInitialize)diagram).BeginInit();
			diagram.BackColor = Color.Blue;
			((ISupportInitialize)diagram).EndInit();
			// Neither the edit between BeginInit and EndInit nor EndInit itself raised
			// ElementChanged.
			Assert.Equal(2, changed);

			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(diagram);
			// ShouldSerializeValue is true only where a value differs from its default.
			Assert.True(properties["Rotated"].ShouldSerializeValue(diagram));
			Assert.False(properties["BorderVisible"].ShouldSerializeValue(diagram));
			diagram.BorderVisible = false;
			Assert.True(properties["BorderVisible"].ShouldSerializeValue(diagram));
			// A fresh diagram is needed because this one's BorderColor was set to red above.
			Assert.False(properties["BorderColor"].ShouldSerializeValue(new XYDiagram()));

			// The converter describes the diagram as a parameterless constructor call; IsType
			// checks the exact type, so even this subclass comes back as a plain XYDiagram.
			InstanceDescriptor descriptor = (InstanceDescriptor)TypeDescriptor.GetConverter(diagram).ConvertTo(diagram, typeof(InstanceDescriptor));
			Assert.IsType<XYDiagram>(descriptor.Invoke());
			Assert.Empty(descriptor.Arguments);

			diagram.AxisX.Reverse = true;
			diagram.Shadow.Visible = true;
			XYDiagram assigned = new XYDiagram();
			assigned.Assign(diagram);
			// Clone and Assign must both carry the diagram's, axis's and shadow's settings, with
			// new axis objects rather than shared ones.
			foreach(XYDiagram copy in new[] { (XYDiagram)diagram.Clone(), assigned }) {
				Assert.True(copy.Rotated && copy.AxisX.Reverse && copy.Shadow.Visible && !copy.BorderVisible);
				Assert.Equal(Color.Red, copy.BorderColor);
				Assert.NotSame(diagram.AxisX, copy.AxisX);
			}

			ConstantLine line = new ConstantLine();
			Strip strip = new Strip();
			diagram.AxisY.ConstantLines.Add(line);
			diagram.AxisX.Strips.Add(strip);
			// The order is checked too: AxisY's constant line comes before AxisX's strip.
			Assert.Equal(new ILegendItem[] { line, strip }, diagram.LegendItems());
			Assert.True(diagram.Has(diagram.AxisX) && diagram.Has(diagram.AxisY) && diagram.Has(line) && diagram.Has(strip));
			Assert.False(diagram.Has(new Strip()));

			diagram.Dispose();
			// Disposing drops the axes, and a second Dispose must not throw.
			Assert.Null(diagram.AxisX);
			diagram.Dispose();
		}

		[LicenseProvider(typeof(DXChartsLicenseProvider))]
		class Licensed : Component {
		}

		[Fact]
		public void TheLicenceProviderRefuses() {
			// Validate asks the provider named by the attribute with exceptions allowed, so a
			// provider that refuses makes the call throw LicenseException.
			Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Licensed)));
		}
	}
}
