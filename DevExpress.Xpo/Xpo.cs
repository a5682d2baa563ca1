using System;
using System.Reflection;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
	/// <summary>
	/// An object that lives in a session.
	/// </summary>
	public interface IXPSimpleObject {
		Session Session { get; }
	}
	/// <summary>
	/// Links the two sides of a many-to-many relation; it gets no class info of its own.
	/// </summary>
	public class IntermediateObject : IXPSimpleObject {
		private readonly Session session;
		public IntermediateObject(Session session) {
			this.session = session;
		}
		public Session Session {
			get { return session; }
		}
	}
	public static class XpoDefault {
		/// <summary>
		/// Read and write members and create objects through emitted code rather than reflection.
		/// </summary>
		public static bool UseFastAccessors = true;
	}
	public static class Res {
		public static string GetString(string name, params object[] args) {
			switch(name) {
				case "Metadata_CantPersistGenericType":
					return string.Format("The generic type '{0}' cannot be persistent.", args);
				case "Metadata_SeveralClassesWithSameName":
					return string.Format("The assembly '{0}' has the class '{1}', but a class of that name is already registered.", args);
			}
			return name;
		}
	}
	public static class XPTypeActivator {
		/// <summary>
		/// The type of the given name in the assembly of the given name, or null when there is none.
		/// </summary>
		public static Type GetType(string assemblyName, string typeName) {
			try {
				return Assembly.Load(assemblyName).GetType(typeName);
			} catch(Exception) {
				return null;
			}
		}
	}
}

namespace DevExpress.Xpo.Exceptions {
	public class SessionCtorAbsentException : Exception {
		public SessionCtorAbsentException(XPClassInfo classInfo)
			: base(string.Format("The class '{0}' has no constructor that takes the session it is created in.", classInfo.FullName)) {
		}
	}
	public class SessionMixingException : Exception {
		public SessionMixingException(Session session, IXPSimpleObject obj)
			: base(string.Format("The object '{0}' belongs to another session than the one it was created in.", obj)) {
		}
	}
}
