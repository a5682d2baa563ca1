/*
 * Builds an XYDiagram from the command-line options, draws a chart of it with one new series onto
 * a 400 by 300 bitmap cleared to WhiteSmoke, and saves that as a PNG to the path in args[0]. It
 * returns 0, or 2 for an unknown option.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;

namespace Examples {
	/// <summary>
	/// Examples.exe chart OUT.png [rotated] [reverseX] [reverseY] [axisXMax] [axisYMax] [noBorder]
	/// [borderColor=NAME] [backColor=NAME]: draws one XYDiagram with one series into a 400 x 300 PNG.
	/// </summary>
	static class ChartExample {
		public static int Run(string[] args) {
			XYDiagram diagram = new XYDiagram();
			// Starts at 1 because args[0] is the output path.
			for(int i = 1; i < args.Length; i++) {
				// "backColor=Navy" splits into "backColor" and "Navy"; flags without "=" give a
				// single element.
				string[] option = args[i].Split('=');
				switch(option[0]) {
					case "rotated": diagram.Rotated = true; break;
					case "reverseX": diagram.AxisX.Reverse = true; break;
					case "reverseY": diagram.AxisY.Reverse = true; break;
					case "axisXMax": diagram.AxisX.Position = AxisPosition.Max; break;
					case "axisYMax": diagram.AxisY.Position = AxisPosition.Max; break;
					case "noBorder": diagram.BorderVisible = false; break;
					case "borderColor": diagram.BorderColor = Color.FromName(option[1]); break;
					case "backColor": diagram.BackColor = Color.FromName(option[1]); break;
					// Returns before anything is drawn, so no file is written.
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			Chart chart = new Chart(diagram);
			chart.Series.Add(new Series());
			using(Bitmap bitmap = new Bitmap(400, 300))
			using(Graphics graphics = Graphics.FromImage(bitmap)) {
				graphics.Clear(Color.WhiteSmoke);
				chart.Draw(graphics, new Rectangle(0, 0, 400, 300));
				bitmap.Save(args[0], ImageFormat.Png);
			}
			Console.WriteLine("Drew the diagram into " + args[0]);
			return 0;
		}
	}
}
