/*
 * Declares the attributes that mark a class, struct, field or property as stored or not stored,
 * give the stored value that stands for null, and set how a class's members are persisted by
 * default. The metadata types read them back by type, through FindAttributeInfo or Type.IsDefined.
 */
using System;

namespace DevExpress.Xpo {
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class PersistentAttribute : Attribute {
		/// <summary>
		/// The attribute's Type, kept for calls that take a Type, such as HasAttribute.
		/// </summary>
		public static readonly Type AttributeType = typeof(PersistentAttribute);
	}
	/// <summary>
	/// Unlike PersistentAttribute, this one cannot be put on a struct.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class NonPersistentAttribute : Attribute {
		public static readonly Type AttributeType = typeof(NonPersistentAttribute);
	}
	/// <summary>
	/// The stored value that stands for null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class NullValueAttribute : Attribute {
		/// <summary>
		/// Kept as given, of any type; the example's Item.Rank passes -1, its own initial value.
		/// </summary>
		private readonly object value;
		public NullValueAttribute(object value) {
			this.value = value;
		}
		public object Value {
			get { return value; }
		}
	}
	public enum DefaultMembersPersistence {
		Default,
		OnlyDeclaredAsPersistent
	}
	/// <summary>
	/// Allowed on classes only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DefaultMembersPersistenceAttribute : Attribute {
		private readonly DefaultMembersPersistence defaultMembersPersistence;
		public DefaultMembersPersistenceAttribute(DefaultMembersPersistence defaultMembersPersistence) {
			this.defaultMembersPersistence = defaultMembersPersistence;
		}
		public DefaultMembersPersistence DefaultMembersPersistence {
			get { return defaultMembersPersistence; }
		}
	}
}
