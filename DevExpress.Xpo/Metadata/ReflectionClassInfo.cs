/*
 * Builds persistence metadata for a CLR type by reflection. The constructor first resolves the
 * base type's class info, then copies the type's attributes and walks its fields and properties
 * into member infos, which register themselves here. Finally it adds itself to the dictionary.
 * Creating objects is lazy: the first call to CreateObjectInstance chooses a constructor shape and
 * wraps it in an IConstructor. That wrapper runs the constructor either by reflection or through a
 * DynamicMethod cached per ConstructorInfo. Name lookups use a hashtable built from the
 * own-members list on first use and cleared whenever a member is added or the cache is dropped.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Collections;
using DevExpress.Xpo;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Helpers;
namespace DevExpress.Xpo.Metadata {
	public sealed class ReflectionClassInfo:XPClassInfo {
		public delegate void CreateType(TypeBuilder builder);
		/// <summary>
		/// Matches the emitted DynamicMethod signature: argument 0 is the session and argument 1 is
		/// the class info, which EmitParameters loads as Ldarg_0 and Ldarg_1.
		/// </summary>
		private delegate object CreatorDelegate(Session session,XPClassInfo ci);
		#region ICreator
		public interface ICreator {
			object Create(Session session,XPClassInfo ci);
		}
		#endregion
		private interface IConstructor {
			object Create(Session session,XPClassInfo ci);
		}
		/// <summary>
		/// Used for abstract types and for types with no usable constructor, so every creation
		/// attempt ends in SessionCtorAbsentException.
		/// </summary>
		private class NullConstructor:IConstructor {
			#region IConstructor Members
			object IConstructor.Create(Session session, XPClassInfo classInfo) {
				throw new SessionCtorAbsentException(classInfo);
			}
			#endregion
		}
		/// <summary>
		/// Runs a parameterless constructor. Its subclasses reuse the caching and emitting logic
		/// and change only EmitParameters, CheckParameters and InvokeConstructor.
		/// </summary>
		private class ConstructorWithoutSession:IConstructor,ICreator {
			private CreatorDelegate creator;
			protected CreatorDelegate Creator {
				get { return creator; }
			}
			/// <summary>
			/// Static and shared by every wrapper of every subclass, keyed by ConstructorInfo, so
			/// each constructor is emitted at most once per process.
			/// </summary>
			private static Hashtable creators = new Hashtable();
			private ConstructorInfo constr;
			protected ConstructorInfo Constr {
				get { return constr; }
			}
			public ConstructorWithoutSession(ConstructorInfo constr) {
				this.constr = constr;
				if(XpoDefault.UseFastAccessors) {
					// Reads without the lock first and reads again under the lock, so two threads
					// racing on the same constructor do not both emit a method.
					creator = (CreatorDelegate)creators[Constr];
					if(creator == null) {
						lock (creators) {
							creator = (CreatorDelegate)creators[Constr];
							if(creator == null) {
								// Tying the DynamicMethod to the declaring type lets its IL reach
								// that type's non-public constructors.
								DynamicMethod method = new DynamicMethod(string.Empty, typeof(object), new Type[]{typeof(Session), typeof(XPClassInfo)}, Constr.DeclaringType);
								EmitCreator(method.GetILGenerator());
								creator = (CreatorDelegate)method.CreateDelegate(typeof(CreatorDelegate));
								creators[Constr] = creator;
							}
						}
					}
				}
				else {
					// Binds to the virtual InvokeConstructor, so the override for the actual
					// constructor shape runs through reflection.
					creator = new CreatorDelegate(InvokeConstructor);
				}
			}
			protected virtual void CheckParameters(Session session, XPClassInfo ci) {
				// A parameterless constructor cannot receive a session, so an IXPSimpleObject type
				// built this way is only allowed for Session.DefaultSession.
				if(session!=Session.DefaultSession && typeof(IXPSimpleObject).IsAssignableFrom(ci.ClassType)) {
					throw new SessionCtorAbsentException(ci);
				}
			}
			protected virtual object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(null);
			}
			#region ICreator Members
			object ICreator.Create(Session session, XPClassInfo ci) {
				return InvokeConstructor(session, ci);
			}
			#endregion
			#region IConstructor Members
			object IConstructor.Create(Session session, XPClassInfo ci) {
				// The check runs on every creation, because the emitted delegate only casts and
				// has no way to report a session of the wrong kind.
				CheckParameters(session, ci);
				return Creator(session, ci);
			}
			#endregion
			protected virtual void EmitParameters(ILGenerator ilGenerator) {
			}
			private void CreateCreator(TypeBuilder typeBuilder) {
				typeBuilder.AddInterfaceImplementation(typeof(ICreator));
				MethodBuilder method = typeBuilder.DefineMethod("Create", MethodAttributes.Public | MethodAttributes.Virtual, typeof(object), new Type[] {typeof(Session), typeof(XPClassInfo)});
				ILGenerator ilGenerator = method.GetILGenerator();
				EmitCreator(ilGenerator);
				typeBuilder.DefineMethodOverride(method, typeof(ICreator).GetMethod("Create"));
			}
			private void EmitCreator(ILGenerator ilGenerator) {
				EmitParameters(ilGenerator);
				// The emitted body pushes whatever EmitParameters loaded, runs newobj on the
				// constructor and returns the new object.
				ilGenerator.Emit(OpCodes.Newobj, Constr);
				ilGenerator.Emit(OpCodes.Ret);
			}
		}
		/// <summary>
		/// Wraps a constructor that takes a single Session or Session-derived parameter.
		/// </summary>
		private class Constructor:ConstructorWithoutSession {
			private Type sessionType;
			protected Type SessionType { 
				get { return sessionType; } 
			}
			protected override void EmitParameters(ILGenerator ilGenerator) {
				ilGenerator.Emit(OpCodes.Ldarg_0);
				if(SessionType != null) {
					ilGenerator.Emit(OpCodes.Castclass, SessionType);
				}
			}
			protected override void CheckParameters(Session session, XPClassInfo ci) {
				// Rejects a session of the wrong subtype up front; otherwise the emitted Castclass
				// would fail with InvalidCastException.
				if (SessionType != null && !SessionType.IsInstanceOfType(session)) { 
					throw new SessionCtorAbsentException(ci); 
				} 
			}
			protected override object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(new object[] { session });
			}
			public Constructor(ConstructorInfo constr)
				: base(constr) {
				// For a constructor taking a subclass of Session, SessionType is that subclass and
				// is both checked and cast. For a constructor taking exactly Session, it becomes
				// null and no check or cast happens.
				sessionType = constr.GetParameters()[0].ParameterType;
				if (sessionType == typeof(Session)) {
					sessionType = null;
				}
			}
		}
		/// <summary>
		/// Wraps a (Session, XPClassInfo) constructor: the base class pushes the session, then
		/// Ldarg_1 pushes the class info.
		/// </summary>
		sealed class ConstructorWithClassInfo:Constructor {
			public ConstructorWithClassInfo(ConstructorInfo constr) : base(constr) {
			}
			protected override void EmitParameters(ILGenerator ilGenerator) {
				base.EmitParameters(ilGenerator);
				ilGenerator.Emit(OpCodes.Ldarg_1);
			}
			protected override object InvokeConstructor(Session session, XPClassInfo ci) {
				return Constr.Invoke(new object[] {session, ci});
			}
		}
		protected override void DropCache() {
			membersCache = null;
			base.DropCache();
		}
		/// <summary>
		/// A persistent struct member recurses with itself as the value parent, so the struct's
		/// fields become dotted members of this class. Inherited members are collected only when no
		/// base class info exists; otherwise DeclaredOnly applies because the base info already
		/// owns them.
		/// </summary>
		private void InternalCollectMembers(Type currentType, XPMemberInfo currentValueParent, bool inherited) {
			BindingFlags MemberBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			if(!inherited) MemberBindingFlags|=BindingFlags.DeclaredOnly;
			foreach(FieldInfo info in currentType.GetFields(MemberBindingFlags)) {
				// The member info constructor adds itself to this class through Owner.AddMember,
				// so the local variable only decides whether to recurse.
				XPMemberInfo xpInfo = new ReflectionFieldInfo(this,info,currentValueParent);
				if(xpInfo.IsStruct && xpInfo.HasAttribute(PersistentAttribute.AttributeType)) {
					InternalCollectMembers(xpInfo.MemberType,xpInfo,false);
				}
			}
			foreach(PropertyInfo propInfo in currentType.GetProperties(MemberBindingFlags)) {
				// Properties whose accessors cannot be inspected under the current security
				// settings are skipped.
				try {
					MethodInfo get = propInfo.GetGetMethod(true), set = propInfo.GetSetMethod(true);
					// Skips write-only and indexed properties.
					if(get == null) continue;
					if(get.GetParameters().Length!=0) continue;
					// A virtual property whose name the base class info already knows is treated
					// as an override and skipped, so the member appears only once.
					if(get.IsVirtual || (set != null && set.IsVirtual))
						if(BaseClass != null && BaseClass.GetMember(propInfo.Name) != null) continue;
					XPMemberInfo xpInfo = new ReflectionPropertyInfo(this,propInfo,currentValueParent);
					if(xpInfo.IsStruct && xpInfo.HasAttribute(PersistentAttribute.AttributeType)) {
						InternalCollectMembers(xpInfo.MemberType,xpInfo,false);
					}
				} catch(System.Security.SecurityException) {
				}
			}
		}
		private IList ownMembers=new ArrayList();
		private void CollectMembers(Type currentType) {
			InternalCollectMembers(classType,null,BaseClass==null);
		}
		public override void AddMember(XPMemberInfo newMember) {
			// Clearing the cache makes the next GetOwnMember rebuild it with the new member.
			ownMembers.Add(newMember);
			membersCache = null;
			base.AddMember(newMember);
		}
		private Type classType;
		public ReflectionClassInfo(Type classType, XPDictionary dictionary)
			: base(dictionary) {
			this.classType=classType;
			// Must come before CollectMembers, which reads BaseClass. A null result widens
			// collection to inherited members.
			this.baseClass=Dictionary.QueryClassInfo(classType.BaseType);
			foreach(Attribute attrib in classType.GetCustomAttributes(false))
				AddAttribute(attrib);
			CollectMembers(classType);
			InitServiceMembers();
			CheckMembers();
			Dictionary.AddClassInfo(this);
		}
		private IDictionary membersCache = null;
		/// <summary>
		/// Builds the name-to-member map on first lookup. Hashtable.Add throws if two own members
		/// share a name.
		/// </summary>
		protected internal override XPMemberInfo GetOwnMember(string memberName) {
			if (membersCache == null) {
				membersCache = new Hashtable();
				foreach(XPMemberInfo xpInfo in OwnMembers)
					membersCache.Add(xpInfo.Name, xpInfo);
			}
			return (XPMemberInfo)membersCache[memberName];
		}
		private XPClassInfo baseClass;
		public override XPClassInfo BaseClass {
			get { return baseClass; }
		}
		public override ICollection OwnMembers {
			get { return ownMembers; }
		}
		private IConstructor creator;
		private IConstructor Creator {
			get {
				if (creator == null) {
					creator = CreateConstructor();
				}
				return creator;
			}
		}
		/// <summary>
		/// Shapes are tried in this order: (Session, XPClassInfo), then (Session), then none. For
		/// example, a class with both a (Session) and a parameterless constructor gets a
		/// Constructor wrapper.
		/// </summary>
		private IConstructor CreateConstructor() {
			if(ClassType.IsAbstract)
				return new NullConstructor();
			ConstructorInfo[] constructors = classType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			foreach(ConstructorInfo constr in constructors) {
				ParameterInfo[] parameters = constr.GetParameters();
				if(parameters.Length == 2 && typeof(Session).IsAssignableFrom(parameters[0].ParameterType) && typeof(XPClassInfo).IsAssignableFrom(parameters[1].ParameterType)) {
					return new ConstructorWithClassInfo(constr); 
				}
			}
			foreach(ConstructorInfo constr in constructors) {
				ParameterInfo[] parameters = constr.GetParameters();
				if(parameters.Length == 1 && typeof(Session).IsAssignableFrom(parameters[0].ParameterType)) {
					return new Constructor(constr); 
				}
			}
			foreach(ConstructorInfo constr in constructors) {
				ParameterInfo[] parameters = constr.GetParameters();
				if(parameters.Length == 0) { 
					return new ConstructorWithoutSession(constr); 
				} 
			} 
			return new NullConstructor(); 
		}
		public override string FullName {
			get { return ClassType.FullName; }
		}		
		public override string AssemblyName {
			get { 
				string name = ClassType.Assembly.FullName;
				// An assembly full name starts with the simple name followed by a comma, so only
				// the text before the first comma is kept.
				int index = name.IndexOf(',');
				if(index > 0)
					name = name.Substring(0, index).TrimEnd();
				return name; 
			}
		}
		protected override string GetDefaultTableName() {
			return ClassType.Name; 
		}
		protected override bool CanPersist {
			get {
				// Generic types never persist. Marking one Persistent explicitly throws instead of
				// being silently ignored.
				if(ClassType.IsGenericType || ClassType.IsGenericTypeDefinition) {
					if(HasAttribute(PersistentAttribute.AttributeType)) {
						throw new InvalidOperationException(Res.GetString("Metadata_CantPersistGenericType", classType.FullName));
					}
					return false;
				}
				else return IsPersistentObjectType(classType) && !HasAttribute(NonPersistentAttribute.AttributeType);
			}
		}
		public override Type ClassType {
			get { return classType; }
		}
		protected override object CreateObjectInstance(Session session) {
			object theObject = Creator.Create(session, this);
			IXPSimpleObject simpleObject = theObject as IXPSimpleObject;
			// The constructor may bind the object to another session, for example the default
			// session in a parameterless constructor, and that is reported as session mixing.
			if(simpleObject != null && simpleObject.Session != session)
				throw new SessionMixingException(session, simpleObject);
			return theObject;
		}
		/// <summary>
		/// Uses this class's attribute if present; otherwise walks up the chain of reflection base
		/// classes, falling back to Default when the chain ends.
		/// </summary>
		public DefaultMembersPersistence DefaultMembersPersistence { 
			get {
				DefaultMembersPersistenceAttribute attr = (DefaultMembersPersistenceAttribute)FindAttributeInfo(typeof(DefaultMembersPersistenceAttribute));
				if(attr == null) {
					ReflectionClassInfo rci = BaseClass as ReflectionClassInfo;
					if(rci == null) {
						return DefaultMembersPersistence.Default;
					}
					return rci.DefaultMembersPersistence;
				} else {
					return attr.DefaultMembersPersistence;
				}
			}
		}
	}
}
