/*
 * Specializes the license provider base only by reporting the charts product kind through an
 * overridden property.
 */
using DevExpress.Utils;

namespace DevExpress.Utils.About {
	public class DXChartsLicenseProvider : DXLicenseProvider {
		protected override ProductKind Kind
		{ 
			get { return ProductKind.DevExpressXtraCharts; }
		}

		public DXChartsLicenseProvider() : base() { }
	}
}
