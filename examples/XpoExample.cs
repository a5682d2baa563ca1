/*
 * Defines sample types and runs them through a ReflectionDictionary. It prints Place's class and
 * member metadata, looks classes up by assembly and class name, creates a Place and writes and
 * reads its members with fast accessors on and then off, and lists the classes a design surface's
 * DesignTimeReflection reports. Item counts as a persistent object type because it implements
 * IXPSimpleObject. Place adds a struct member, a property, a non-persistent field and a readonly
 * field to it. XpoDesignRoot, its designer and TypeResolver let the design surface load a root
 * component.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace Examples {
	/// <summary>
	/// Marked persistent, so a member of this struct type can be stored.
	/// </summary>
	[Persistent]
	public struct Location {
		public int X;
		public int Y;
	}
	public class Item : IXPSimpleObject {
		private readonly Session session;
		public Item(Session session) {
			this.session = session;
		}
		public Session Session {
			get { return session; }
		}
		public string Name;
		/// <summary>
		/// The stored value standing for null equals the field's initial value, -1.
		/// </summary>
		[NullValue(-1)]
		public int Rank = -1;
	}
	public class Place : Item {
		public Place(Session session, XPClassInfo classInfo) : base(session) {
		}
		/// <summary>
		/// Members of the struct are reached by dotted names such as "Location.X".
		/// </summary>
		[Persistent]
		public Location Location;
		public DateTime Visited { get; set; }
		[NonPersistent]
		public string Note;
		/// <summary>
		/// Readonly, with 1 as its initial value; Run still writes 9 to it through SetValue.
		/// </summary>
		public readonly int Floor = 1;
	}
	/// <summary>
	/// The root component the designer host loads, with a root designer of its own, since Mono's
	/// default one for components is not implemented.
	/// </summary>
	[Designer(typeof(XpoDesignRootDesigner), typeof(IRootDesigner))]
	public class XpoDesignRoot : Component {
	}
	/// <summary>
	/// Offers no view technologies and no view, which is enough for the design surface to load the
	/// root.
	/// </summary>
	public class XpoDesignRootDesigner : ComponentDesigner, IRootDesigner {
		public ViewTechnology[] SupportedTechnologies {
			get { return new ViewTechnology[0]; }
		}
		public object GetView(ViewTechnology technology) {
			return null;
		}
	}
	/// <summary>What the designer host needs to resolve the example's types by name.</summary>
	public class TypeResolver : ITypeResolutionService {
		public Type GetType(string name) {
			return GetType(name, false, false);
		}
		public Type GetType(string name, bool throwOnError) {
			return GetType(name, throwOnError, false);
		}
		/// <summary>
		/// Tries Type.GetType first, then each loaded assembly in order, returning the first match.
		/// </summary>
		public Type GetType(string name, bool throwOnError, bool ignoreCase) {
			// Mono's host names its root class with the assembly, which Type.GetType resolves.
			Type qualified = Type.GetType(name, false, ignoreCase);
			if(qualified != null)
				return qualified;
			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type type = assembly.GetType(name, false, ignoreCase);
				if(type != null)
					return type;
			}
			if(throwOnError)
				throw new TypeLoadException(name);
			return null;
		}
		public Assembly GetAssembly(AssemblyName name) {
			return Assembly.Load(name);
		}
		public Assembly GetAssembly(AssemblyName name, bool throwOnError) {
			return Assembly.Load(name);
		}
		public string GetPathOfAssembly(AssemblyName name) {
			return Assembly.Load(name).Location;
		}
		public void ReferenceAssembly(AssemblyName name) {
		}
	}

	/// <summary>
	/// Examples.exe xpo: class metadata, lookup by name, member values, object creation and the
	/// design-time catalogue of the example's persistent classes.
	/// </summary>
	static class XpoExample {
		public static int Run(string[] args) {
			XPDictionary dictionary = new ReflectionDictionary();
			XPClassInfo place = dictionary.QueryClassInfo(typeof(Place));
			// BaseClass here is Item's class info, so its FullName is printed.
			Console.WriteLine("{0}: persistent {1}, table {2}, base {3}", place.FullName, place.IsPersistent, place.TableName, place.BaseClass.FullName);
			foreach(XPMemberInfo member in place.OwnMembers)
				Console.WriteLine("  {0} ({1}): persistent {2}, field {3}", member.Name, member.MemberType.Name, member.IsPersistent, member.MappingField);
			Console.WriteLine("by name: {0}", dictionary.QueryClassInfo("Examples", "Examples.Item").FullName);
			// An unknown class name is expected to give null here, not an exception.
			Console.WriteLine("unknown name: {0}", dictionary.QueryClassInfo("Examples", "Examples.Nothing") == null ? "null" : "found");

			// Each pass sets the flag before querying a new dictionary, so the second pass does
			// not reuse class info built in the first.
			foreach(bool fast in new[] { true, false }) {
				XpoDefault.UseFastAccessors = fast;
				XPClassInfo info = new ReflectionDictionary().QueryClassInfo(typeof(Place));
				Place obj = (Place)info.CreateObject(Session.DefaultSession);
				info.GetMember("Location.X").SetValue(obj, 5);
				// Writes null to a DateTime property; the print below substitutes "null" for
				// values that come back null.
				info.GetMember("Visited").SetValue(obj, null);
				info.GetMember("Floor").SetValue(obj, 9);
				Console.WriteLine("fast accessors {0}: Location.X {1}, Rank {2}, Visited {3}, Floor {4}", fast,
					info.GetMember("Location.X").GetValue(obj), info.GetMember("Rank").GetValue(obj) ?? "null",
					info.GetMember("Visited").GetValue(obj) ?? "null", info.GetMember("Floor").GetValue(obj));
			}
			// Restores the static flag, which the loop leaves false, to its initial value.
			XpoDefault.UseFastAccessors = true;

			ServiceContainer services = new ServiceContainer();
			// The design surface asks this container for ITypeResolutionService when it resolves
			// the root type.
			services.AddService(typeof(ITypeResolutionService), new TypeResolver());
			using(DesignSurface surface = new DesignSurface(services)) {
				surface.BeginLoad(typeof(XpoDesignRoot));
				DesignTimeReflection designTime = new DesignTimeReflection(surface);
				// Lists whatever classes DesignTimeReflection finds through the loaded surface.
				foreach(XPClassInfo info in designTime.Classes)
					Console.WriteLine("design time: {0}", info.FullName);
			}
			return 0;
		}
	}
}
