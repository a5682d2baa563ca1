using System;
using System.Collections;

namespace DevExpress.Xpo.Metadata {
	/// <summary>
	/// Metadata of one member of a class: its type, value, whether it is stored and in which field.
	/// A member of a struct member has that member as its value parent.
	/// </summary>
	public abstract class XPMemberInfo : XPTypeInfo {
		public static readonly IList EmptyList = ArrayList.ReadOnly(new ArrayList());
		private readonly XPClassInfo owner;
		private readonly bool isReadOnly;
		protected XPMemberInfo valueParent;
		protected IList subMembersArray = EmptyList;
		protected XPMemberInfo(XPClassInfo owner, bool isReadOnly) {
			this.owner = owner;
			this.isReadOnly = isReadOnly;
		}
		public XPClassInfo Owner {
			get { return owner; }
		}
		public bool IsReadOnly {
			get { return isReadOnly; }
		}
		public XPMemberInfo ValueParent {
			get { return valueParent; }
		}
		public abstract string Name { get; }
		public abstract Type MemberType { get; }
		public abstract bool IsPublic { get; }
		public abstract bool IsStruct { get; }
		/// <summary>
		/// Aliases are not declared in this library, so no member is aliased.
		/// </summary>
		public virtual bool IsAliased {
			get { return false; }
		}
		/// <summary>
		/// The type a value is stored as: a nullable's underlying type, an enum's integral type.
		/// </summary>
		public Type StorageType {
			get {
				Type type = Nullable.GetUnderlyingType(MemberType) ?? MemberType;
				return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
			}
		}
		/// <summary>
		/// Whether one field can hold a value of this type.
		/// </summary>
		public static bool IsStorableType(Type type) {
			return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) ||
				type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
		}
		protected abstract bool CanPersist { get; }
		public bool IsPersistent {
			get { return CanPersist; }
		}
		protected abstract string GetDefaultMappingField();
		public string MappingField {
			get { return GetDefaultMappingField(); }
		}
		public abstract object GetValue(object theObject);
		public abstract void SetValue(object theObject, object theValue);
		public abstract object GetConst(object target, XPMemberInfo targetMember);
	}
}
