/*
 * Base class for field- and property-backed members. It supplies value access through a lazily
 * built IFieldAccessor: either emitted getter and setter DynamicMethods cached per MemberInfo, or
 * the subclass's own reflection implementation. Members nested inside a persistent struct are
 * wrapped so the struct is read, changed and written back. GetValue and SetValue also map a
 * configured null value to and from null.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;
namespace DevExpress.Xpo.Metadata {
	public abstract class ReflectionMemberInfo:XPMemberInfo, IFieldAccessor {
		/// <summary>
		/// Static cache of emitted accessors, keyed by MemberInfo and shared by all member infos.
		/// </summary>
		private static Hashtable accessors=new Hashtable();
		private IFieldAccessor fieldAccessor;
		private bool inited;
		private string name;
		private delegate object GetValueDelegate(object obj);
		private delegate void SetValueDelegate(object obj, object value);
		class DelegateFieldAccessor : IFieldAccessor {
			private GetValueDelegate get;
			private SetValueDelegate set;
			public DelegateFieldAccessor(GetValueDelegate get, SetValueDelegate set) {
				this.get = get;
				this.set = set;
			}
			public void SetValue(object theObject, object value) {
				set(theObject, value);
			}
			public object GetValue(object theObject) {
				return get(theObject);
			}
		}
		/// <summary>
		/// A struct parent comes back as a boxed copy, so a write reads the parent, changes the box
		/// and stores it back. For Address.City, Address is read, City is set on the box, and the
		/// box is written into the owner.
		/// </summary>
		sealed class ValueParentAccessor:IFieldAccessor {
			private XPMemberInfo valueParent;
			private IFieldAccessor accessor;
			#region IFieldAccessor Members
			object IFieldAccessor.GetValue(object theObject) {
				return accessor.GetValue(valueParent.GetValue(theObject));
			}
			void IFieldAccessor.SetValue(object theObject, object theValue) {
				object theValueObject=valueParent.GetValue(theObject);
				accessor.SetValue(theValueObject,theValue);
				valueParent.SetValue(theObject,theValueObject);
			}
			#endregion
			public ValueParentAccessor(XPMemberInfo valueParent,IFieldAccessor accessor) {
				this.valueParent=valueParent;
				this.accessor=accessor;
			}
			public IFieldAccessor Accessor { 
				get { return accessor; }
			}
		}
		private void CreateAccessor() {
			// Built in a local and published once, so another thread never sees the unwrapped accessor.
			IFieldAccessor fieldAccessor;
			if(XpoDefault.UseFastAccessors) {
				fieldAccessor=(IFieldAccessor)accessors[Info];
				if(fieldAccessor==null) {
					lock(accessors) {
						fieldAccessor=(IFieldAccessor)accessors[Info];
						if(fieldAccessor==null) {
							DynamicMethod getter=new DynamicMethod(string.Empty, typeof(object), new Type[] { typeof(object) }, Info.DeclaringType);
							CreateGetter(getter.GetILGenerator());
							DynamicMethod setter=new DynamicMethod(string.Empty, null, new Type[] { typeof(object), typeof(object) }, Info.DeclaringType);
							CreateSetter(setter.GetILGenerator());
							fieldAccessor=new DelegateFieldAccessor((GetValueDelegate)getter.CreateDelegate(typeof(GetValueDelegate)),(SetValueDelegate)setter.CreateDelegate(typeof(SetValueDelegate)));
							accessors[Info]=fieldAccessor;
						}
					}
				}
			}
			else {
				fieldAccessor=this;
			}
			if(ValueParent!=null) {
				fieldAccessor=new ValueParentAccessor(ValueParent,fieldAccessor);
			}
			this.fieldAccessor=fieldAccessor;
		}
		private IFieldAccessor Accessor {
			get {
				if(fieldAccessor==null) {
					CreateAccessor();
				}
				return fieldAccessor;
			}
		}
		protected override void DropCache() {
			inited = false;
			base.DropCache();
		}
		protected abstract MemberInfo Info { get; }
		/// <summary>
		/// Adds this member to the sub-member list of every struct ancestor, swapping the shared
		/// EmptyList for a private list before the first add. The name is dotted, for example
		/// Address.City.
		/// </summary>
		protected ReflectionMemberInfo(XPClassInfo owner, MemberInfo info, XPMemberInfo valueParent, bool isReadOnly) : base(owner, isReadOnly) {
			this.valueParent = valueParent;
			ReflectionMemberInfo rInfo=valueParent as ReflectionMemberInfo;
			while(rInfo!=null) {
				if(rInfo.subMembersArray==XPMemberInfo.EmptyList) {
					rInfo.subMembersArray=new ArrayList(4);
				}
				rInfo.subMembersArray.Add(this);
				rInfo=rInfo.valueParent as ReflectionMemberInfo;
			}
			this.name=valueParent!=null?(String.Concat(this.valueParent.Name,'.',info.Name)):info.Name;
		}
		protected void Init() {
			if(inited)
				return;
			NullValueAttribute nullValueAttribute=(NullValueAttribute)FindAttributeInfo(typeof(NullValueAttribute));
			// Without a NullValue attribute, DateTime members use the zero-tick DateTime as their
			// null value and other types have none.
			nullValue=(nullValueAttribute!=null)?nullValueAttribute.Value:(MemberType==typeof(DateTime)?new DateTime(0):null);
			inited=true;
		}
		object nullValue;
		private object NullValue {
			get {
				if(!inited)
					Init();
				return nullValue;
			}
		}
		public override string Name {
			get { return name; }
		}
		/// <summary>
		/// If the target member is this member, the target is already its value. Otherwise the
		/// value is resolved through the parent chain and mapped from the null value to null.
		/// </summary>
		public override object GetConst(object target, XPMemberInfo targetMember) {
			if(this==targetMember)
				return target;
			object effectiveValue=(valueParent!=null)?((ValueParentAccessor)Accessor).Accessor.
						GetValue(valueParent.GetConst(target,targetMember)):
						target;
			if(NullValue!=null && NullValue.Equals(effectiveValue))
				effectiveValue=null;
			return effectiveValue;
		}
		public override object GetValue(object theObject) {
			object res=Accessor.GetValue(theObject);
			if(NullValue!=null && NullValue.Equals(res))
				return null;
			return res;
		}
		public override void SetValue(object theObject, object theValue) {
			if(!IsReadOnly)
				Accessor.SetValue(theObject,theValue==null?nullValue:theValue);
		}
		#region ConstructIL
		private void CreateAcc(TypeBuilder typeBuilder) {
			typeBuilder.AddInterfaceImplementation(typeof(IFieldAccessor));
			MethodBuilder accessor = typeBuilder.DefineMethod("GetValue", MethodAttributes.Public | MethodAttributes.Virtual, typeof(object), new Type[] {typeof(object)});
			ILGenerator accGenerator=accessor.GetILGenerator();
			CreateGetter(accGenerator);
			typeBuilder.DefineMethodOverride(accessor,typeof(IFieldAccessor).GetMethod("GetValue"));
			accessor = typeBuilder.DefineMethod("SetValue",MethodAttributes.Public | MethodAttributes.Virtual,null,new Type[] {typeof(object),typeof(object)});
			accGenerator=accessor.GetILGenerator();
			CreateSetter(accGenerator);
			typeBuilder.DefineMethodOverride(accessor,typeof(IFieldAccessor).GetMethod("SetValue"));
		}
		/// <summary>
		/// The emitted setter stores a boxed value into the object. For read-only members only the
		/// return is emitted.
		/// </summary>
		private void CreateSetter(ILGenerator ilGenerator) {
			Label lblNullValue=ilGenerator.DefineLabel();
			if(!IsReadOnly) {
				// A null argument for a non-nullable value type jumps straight to the return and
				// leaves the member unchanged.
				if(MemberType.IsValueType && Nullable.GetUnderlyingType(MemberType)==null) {
					ilGenerator.Emit(OpCodes.Ldarg_1);
					ilGenerator.Emit(OpCodes.Brfalse_S, lblNullValue);
				}
				ilGenerator.Emit(OpCodes.Ldarg_0);
				if (ValueParent != null) {
					// Unbox gives the address inside the boxed parent struct, so the store changes
					// that box, which ValueParentAccessor then writes back.
					ilGenerator.Emit(OpCodes.Unbox,ValueParent.MemberType);
				}
				else {
					ilGenerator.Emit(OpCodes.Castclass, Info.DeclaringType);
				}
				ilGenerator.Emit(OpCodes.Ldarg_1);
				if (MemberType.IsValueType) {
					ilGenerator.Emit(OpCodes.Unbox, MemberType);
					ilGenerator.Emit(OpCodes.Ldobj, MemberType);
				}
				else {
					ilGenerator.Emit(OpCodes.Castclass, MemberType);
				}
				EmitSetter(ilGenerator);
			}
			ilGenerator.MarkLabel(lblNullValue);
			ilGenerator.Emit(OpCodes.Ret);
		}
		/// <summary>
		/// The emitted getter returns the member as an object, boxing value types.
		/// </summary>
		private void CreateGetter(ILGenerator ilGenerator) {
			ilGenerator.Emit(OpCodes.Ldarg_0);
			if (ValueParent != null) {
				// The struct parent is copied into a local and its address is loaded, because a
				// field load or a call on a value type needs an address.
				LocalBuilder parentValue = ilGenerator.DeclareLocal(ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Unbox, ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Ldobj, ValueParent.MemberType);
				ilGenerator.Emit(OpCodes.Stloc_0, parentValue);
				ilGenerator.Emit(OpCodes.Ldloca_S, parentValue);
			}
			else {
				ilGenerator.Emit(OpCodes.Castclass, Info.DeclaringType);
			}
			EmitGetter(ilGenerator);
			if (MemberType.IsValueType) {
				ilGenerator.Emit(OpCodes.Box, MemberType);
			}
			ilGenerator.Emit(OpCodes.Ret);
		}
		#endregion
		protected abstract void EmitGetter(ILGenerator ilGenerator);
		/// <summary>
		/// Nested mapping fields concatenate the parent's mapping field and the member name:
		/// Address plus City gives AddressCity.
		/// </summary>
		protected override string GetDefaultMappingField() {
			if(valueParent==null)
				return Info.Name;
			else
				return valueParent.MappingField+Info.Name;
		}
		protected abstract void EmitSetter(ILGenerator ilGenerator);
		/// <summary>
		/// A value type that is not directly storable is treated as a struct whose fields are
		/// mapped individually.
		/// </summary>
		public override bool IsStruct { get { return MemberType.IsValueType && !IsStorableType(StorageType); } }
	}
}
