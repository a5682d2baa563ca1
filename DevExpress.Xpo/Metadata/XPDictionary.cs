using System;
using System.Collections;

namespace DevExpress.Xpo.Metadata {
	/// <summary>
	/// A catalogue of class metadata, looked up by type or by assembly and class name.
	/// </summary>
	public abstract class XPDictionary {
		public abstract ICollection Classes { get; }
		public virtual void AddClassInfo(XPClassInfo info) {
		}
		public abstract XPClassInfo QueryClassInfo(Type classType);
		public abstract XPClassInfo QueryClassInfo(string assemblyName, string className);
	}
	public class ClassInfoEventArgs : EventArgs {
	}
}
