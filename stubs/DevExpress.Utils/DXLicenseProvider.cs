// Stand-in for the UI toolkit's licence provider base. It is a licence check that always refuses:
// there is no licence here, and nothing lets a component pass it.
using System;
using System.ComponentModel;

namespace DevExpress.Utils {
	public enum ProductKind {
		DevExpressXtraCharts
	}

	public abstract class DXLicenseProvider : LicenseProvider {
		protected abstract ProductKind Kind { get; }

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			if(allowExceptions)
				throw new LicenseException(type, instance, "No licence for " + Kind + " is installed.");
			return null;
		}
	}
}
