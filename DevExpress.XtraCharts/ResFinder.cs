/*
 * Declares an empty internal class whose only member is a parameterless constructor, with no
 * state.
 */
using System.Resources;
using System.Security.Permissions;

namespace DevExpress.XtraCharts {
	internal class ResFinder {
		public ResFinder() {
		}
	}
}
