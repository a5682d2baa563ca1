/*
 * Represents one CLR property as a member. Emitted accessors call the property's get and set
 * methods, while the reflection fallback uses PropertyInfo.GetValue and SetValue. A property
 * without a setter is read-only.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
namespace DevExpress.Xpo.Metadata {
	public sealed class ReflectionPropertyInfo:ReflectionMemberInfo, IFieldAccessor {
		private PropertyInfo info;
		protected override MemberInfo Info {
			get { return info; }
		}
		protected override void EmitGetter(ILGenerator ilGenerator) {
			MethodInfo get = info.GetGetMethod(true);
			// Non-virtual getters and those of a struct, reached by address, use Call.
			ilGenerator.Emit(get.IsVirtual && !info.DeclaringType.IsValueType ? OpCodes.Callvirt : OpCodes.Call, get);
		}
		protected override void EmitSetter(ILGenerator ilGenerator) {
			MethodInfo set = info.GetSetMethod(true);
			ilGenerator.Emit(set.IsVirtual && !info.DeclaringType.IsValueType ? OpCodes.Callvirt : OpCodes.Call, set);
		}
		/// <summary>
		/// The member is read-only when the property has no setter.
		/// </summary>
		public ReflectionPropertyInfo(XPClassInfo owner, PropertyInfo pinfo, XPMemberInfo valueParent): base(owner, pinfo, valueParent, !pinfo.CanWrite) {
			info=pinfo;
			foreach(Attribute attrib in info.GetCustomAttributes(true))
				AddAttribute(attrib);
			Init();
			Owner.AddMember(this);
		}
		public override bool IsPublic {
			// GetAccessors without the non-public flag returns only public accessors, so any
			// public getter or setter makes the member public.
			get { return (info.GetAccessors().Length != 0); }
		}
		protected override bool CanPersist {
			get {
				if(HasAttribute(PersistentAttribute.AttributeType)) return IsStruct ? ValueParent == null : true;
				if(Owner is ReflectionClassInfo && ((ReflectionClassInfo)Owner).DefaultMembersPersistence == DefaultMembersPersistence.OnlyDeclaredAsPersistent) return false;
				if(HasAttribute(NonPersistentAttribute.AttributeType)) return false;
				if(IsAliased) return false;
				if(!IsStorableType(StorageType)) return false;
				// A property that the declaring type's base type also exposes by this name is not
				// persisted.
				if(info.DeclaringType.BaseType.GetProperty(Name)!=null) return false;
				// Persisting requires both a public getter and a public setter, since these
				// overloads ignore non-public accessors.
				if(info.GetGetMethod() == null) return false;
				if(info.GetSetMethod() == null) return false;
				return true;
			}
		}
		public override Type MemberType {
			get { return info.PropertyType; }
		}
		#region IFieldAccessor
		object IFieldAccessor.GetValue(object theObject) {
			return info.GetValue(theObject,null);
		}
		void IFieldAccessor.SetValue(object theObject,object theValue) {
			info.SetValue(theObject,theValue,null);
		}
		#endregion
	}
}
