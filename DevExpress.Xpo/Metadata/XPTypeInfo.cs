using System;
using System.Collections;

namespace DevExpress.Xpo.Metadata {
	/// <summary>
	/// Holds the attributes shared by class and member metadata.
	/// </summary>
	public abstract class XPTypeInfo {
		private readonly IList attributes = new ArrayList();
		public void AddAttribute(Attribute attribute) {
			attributes.Add(attribute);
		}
		/// <summary>
		/// The first added attribute of the given type or a type derived from it, else null.
		/// </summary>
		public Attribute FindAttributeInfo(Type attributeType) {
			foreach(Attribute attribute in attributes)
				if(attributeType.IsInstanceOfType(attribute))
					return attribute;
			return null;
		}
		public bool HasAttribute(Type attributeType) {
			return FindAttributeInfo(attributeType) != null;
		}
		protected virtual void DropCache() {
		}
	}
}
