/*
 * Represents one CLR field as a member. Values are read and written through FieldInfo reflection,
 * or through FormatterServices with a one-element member array when fast accessors are on. The
 * Ldfld/Stfld overrides supply the field access step for the IL accessors that the base class
 * emits.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
namespace DevExpress.Xpo.Metadata {
	public sealed class ReflectionFieldInfo : ReflectionMemberInfo, IFieldAccessor {
		private  MemberInfo[] infoArray;
		private FieldInfo info;
		protected override MemberInfo Info {
			get { return info; }
		}
		protected override void EmitGetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Ldfld, info);
		}
		protected override void EmitSetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Stfld, info);
		}
		/// <summary>
		/// Readonly fields become read-only members. Attributes are added before Init, since Init
		/// looks up the NullValue attribute, and registration with the owner comes last.
		/// </summary>
		public ReflectionFieldInfo(XPClassInfo owner, FieldInfo finfo, XPMemberInfo valueParent): base(owner, finfo, valueParent, finfo.IsInitOnly) {
			info=finfo;
			this.infoArray = new MemberInfo[] { info };			
			foreach(Attribute attrib in info.GetCustomAttributes(true))
				AddAttribute(attrib);
			Init();
			Owner.AddMember(this);
		}
		protected override bool CanPersist {
			get {
				// An explicit Persistent attribute decides first, but a persistent struct field
				// counts only at top level, not inside another struct.
				if(HasAttribute(PersistentAttribute.AttributeType)) return IsStruct ? ValueParent == null : true;
				// OnlyDeclaredAsPersistent excludes every field that lacks an explicit Persistent
				// attribute.
				if(Owner is ReflectionClassInfo && ((ReflectionClassInfo)Owner).DefaultMembersPersistence == DefaultMembersPersistence.OnlyDeclaredAsPersistent) return false;
				if(HasAttribute(NonPersistentAttribute.AttributeType)) return false;
				if(IsAliased) return false;
				if(!info.IsPublic) return false;
				if(info.IsInitOnly) return false;
				if(!IsStorableType(StorageType)) return false;
				return true;
			}
		}
		public override bool IsPublic {
			get { return info.IsPublic; }
		}
		public override Type MemberType {
			get { return info.FieldType; }
		}
		#region IFieldAccessor
		object IFieldAccessor.GetValue(object theObject) {
			return XpoDefault.UseFastAccessors ? GetValueFast(theObject) : info.GetValue(theObject);
		}
		private object GetValueFast(object theObject) {
			return FormatterServices.GetObjectData(theObject, infoArray)[0];
		}
		void IFieldAccessor.SetValue(object theObject,object theValue) {
			// A null value, or fast accessors being off, goes through FieldInfo.SetValue.
			if(theValue == null || !XpoDefault.UseFastAccessors){
				info.SetValue(theObject,theValue);
				return;
			}
			SetValueFast(theObject, theValue);
		}
		private void SetValueFast(object theObject, object theValue) {
			FormatterServices.PopulateObjectMembers(theObject, infoArray, new object[] { theValue });
		}
		#endregion
	}
}
