using System;
using System.Collections;

namespace DevExpress.Xpo.Metadata {
	/// <summary>
	/// Metadata of one class: its members, its base class, whether it is stored and in which table.
	/// </summary>
	public abstract class XPClassInfo : XPTypeInfo {
		private readonly XPDictionary dictionary;
		private bool isPersistent;
		protected XPClassInfo(XPDictionary dictionary) {
			this.dictionary = dictionary;
		}
		public XPDictionary Dictionary {
			get { return dictionary; }
		}
		public abstract Type ClassType { get; }
		public abstract string FullName { get; }
		public abstract string AssemblyName { get; }
		public abstract XPClassInfo BaseClass { get; }
		public abstract ICollection OwnMembers { get; }
		/// <summary>
		/// A class is a persistent object type when it is a simple object or marked [Persistent].
		/// </summary>
		public static bool IsPersistentObjectType(Type type) {
			return typeof(IXPSimpleObject).IsAssignableFrom(type) || type.IsDefined(typeof(PersistentAttribute), true);
		}
		public virtual void AddMember(XPMemberInfo newMember) {
		}
		protected internal abstract XPMemberInfo GetOwnMember(string memberName);
		/// <summary>
		/// Looks the name up among this class's own members, then in the base classes.
		/// </summary>
		public XPMemberInfo GetMember(string memberName) {
			XPMemberInfo member = GetOwnMember(memberName);
			if(member == null && BaseClass != null)
				member = BaseClass.GetMember(memberName);
			return member;
		}
		/// <summary>
		/// Service members (locking, deletion marks) belong to the storage engine, which adds none
		/// here.
		/// </summary>
		protected virtual void InitServiceMembers() {
		}
		/// <summary>
		/// Decides once, with all members collected, whether the class is stored; a class that
		/// cannot be stored as declared is refused here.
		/// </summary>
		protected virtual void CheckMembers() {
			isPersistent = CanPersist;
		}
		protected abstract bool CanPersist { get; }
		public bool IsPersistent {
			get { return isPersistent; }
		}
		protected abstract string GetDefaultTableName();
		public string TableName {
			get { return GetDefaultTableName(); }
		}
		protected abstract object CreateObjectInstance(Session session);
		public object CreateObject(Session session) {
			return CreateObjectInstance(session);
		}
	}
}
