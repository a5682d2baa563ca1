/*
 * Exercises XPO's ReflectionDictionary on small sample types that cover the metadata rules. These
 * rules decide which members persist, how a persistent struct expands into nested members, which
 * constructor gives an object its session, and how lookups by name are cached. Each test builds
 * its own dictionary. XpoDefault.UseFastAccessors is global and is reset after use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.Xpo;
using DevExpress.Xpo.Exceptions;
using DevExpress.Xpo.Metadata;
using Examples;
using Xunit;

namespace Tests.Xpo {
	/// <summary>
	/// Used as a persistent field, this struct expands into the members Size.Width and Size.Height.
	/// Their mapped columns drop the dot.
	/// </summary>
	[Persistent]
	public struct Size {
		public int Width;
		public int Height { get; set; }
	}
	public class Base : IXPSimpleObject {
		public Base(Session session) { Session = session; }
		public Session Session { get; private set; }
		public virtual string Title { get; set; }
	}
	/// <summary>
	/// The creation test can tell which constructor ran, because only the session-only body
	/// overwrites Made.
	/// </summary>
	public class Shape : Base {
		public Shape(Session session, XPClassInfo classInfo) : base(session) { }
		public Shape(Session session) : base(session) { Made = "session"; }
		public string Made = "session and class info";
		public string Name;
		/// <summary>
		/// Private members, the NonPersistent field, the readonly field and the getter-only
		/// property are expected to be non-persistent. Title and the indexer must not appear among
		/// own members.
		/// </summary>
		private string secret = "hidden";
		private int Hidden { get; set; }
		[Persistent] public Size Size;
		[NonPersistent] public string Note;
		public readonly int Fixed = 3;
		public int ReadOnly { get { return 4; } }
		public override string Title { get; set; }
		/// <summary>
		/// NullValue(-1) makes -1 read as null through the member, and writing null stores -1.
		/// </summary>
		[NullValue(-1)] public int Rank = -1;
		public DateTime Created;
		public int this[int i] { get { return i; } }
	}
	/// <summary>
	/// Only members marked Persistent are stored, and the subclass inherits that rule.
	/// </summary>
	[DefaultMembersPersistence(DefaultMembersPersistence.OnlyDeclaredAsPersistent)]
	public class Declared : Base {
		public Declared(Session session) : base(session) { }
		public string Plain;
	}
	public class DeclaredChild : Declared {
		public DeclaredChild(Session session) : base(session) { }
		public string Also;
		[Persistent] public string Kept;
	}
	[Persistent] public class Generic<T> { }
	[Persistent] public class Plain { public int Value; }
	/// <summary>
	/// Each of these types breaks a creation rule. They lack a Session constructor, need a Session
	/// subtype, or hand the base a different session than the one passed in.
	/// </summary>
	public abstract class Abstract : Base { protected Abstract(Session session) : base(session) { } }
	[Persistent] public class NoConstructor { public NoConstructor(int value) { } }
	public class Simple : IXPSimpleObject { public Session Session { get { return Session.DefaultSession; } } }
	public class OwnSession : Session { }
	public class NeedsOwnSession : Base { public NeedsOwnSession(OwnSession session) : base(session) { } }
	public class Mixing : Base { public Mixing(Session session) : base(new Session()) { } }

	/// <summary>
	/// Counts calls to the name resolver, so a test can see which lookups reached it.
	/// </summary>
	class CountingDictionary : ReflectionDictionary {
		public int Resolved;
		protected override XPClassInfo ResolveClassInfoByName(string assemblyName, string typeName) {
			Resolved++;
			return base.ResolveClassInfoByName(assemblyName, typeName);
		}
	}

	public class XpoTests {
		/// <summary>
		/// Finds a member the class declares itself. Single throws if the member is absent.
		/// </summary>
		static XPMemberInfo Member(XPClassInfo info, string name) {
			return info.OwnMembers.Cast<XPMemberInfo>().Single(m => m.Name == name);
		}

		[Fact]
		public void ClassInfoDescribesTheTypeAndItsMembers() {
			ReflectionDictionary dictionary = new ReflectionDictionary();
			XPClassInfo info = dictionary.QueryClassInfo(typeof(Shape));
			Assert.Same(info, dictionary.QueryClassInfo(typeof(Shape)));
			Assert.Same(dictionary.QueryClassInfo(typeof(Base)), info.BaseClass);
			Assert.True(info.IsPersistent);
			Assert.Equal("Shape", info.TableName);
			Assert.Equal(typeof(Shape), info.CreateObject(Session.DefaultSession).GetType());
			var persists = info.OwnMembers.Cast<XPMemberInfo>().ToDictionary(m => m.Name, m => m.IsPersistent);
			Assert.True(persists["Name"] && persists["Size"] && persists["Size.Width"] && persists["Size.Height"] && persists["Rank"]);
			Assert.False(persists["secret"] || persists["Hidden"] || persists["Note"] || persists["Fixed"] || persists["ReadOnly"]);
			Assert.False(persists.ContainsKey("Title") || persists.ContainsKey("Item"));
			// Size.Width maps to the column SizeWidth.
			Assert.Equal("SizeWidth", Member(info, "Size.Width").MappingField);
			Assert.Same(Member(info, "Size"), Member(info, "Size.Height").ValueParent);
			Assert.Equal("Name", Member(info, "Name").MappingField);
		}

		[Fact]
		public void PersistenceRules() {
			ReflectionDictionary dictionary = new ReflectionDictionary();
			Assert.Null(dictionary.QueryClassInfo(typeof(string)));
			XPClassInfo declared = dictionary.QueryClassInfo(typeof(Declared));
			Assert.False(Member(declared, "Plain").IsPersistent);
			XPClassInfo child = dictionary.QueryClassInfo(typeof(DeclaredChild));
			Assert.False(Member(child, "Also").IsPersistent);
			Assert.True(Member(child, "Kept").IsPersistent);
			// Generic types are refused with the library's own message for that case.
			InvalidOperationException generic = Assert.Throws<InvalidOperationException>(() => dictionary.QueryClassInfo(typeof(Generic<int>)));
			Assert.Equal(Res.GetString("Metadata_CantPersistGenericType", typeof(Generic<int>).FullName), generic.Message);

			// A class of the same full name from another assembly is refused.
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Other"), AssemblyBuilderAccess.Run);
			TypeBuilder builder = assembly.DefineDynamicModule("Other").DefineType(typeof(Plain).FullName, TypeAttributes.Public);
			builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(PersistentAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
			Type twin = builder.CreateType();
			Assert.NotNull(dictionary.QueryClassInfo(typeof(Plain)));
			Assert.Throws<InvalidOperationException>(() => dictionary.QueryClassInfo(twin));
		}

		[Fact]
		public void LookupByNameRegistersTheClassAndRemembersMisses() {
			CountingDictionary dictionary = new CountingDictionary();
			XPClassInfo info = dictionary.QueryClassInfo("Tests", typeof(Plain).FullName);
			Assert.Equal(typeof(Plain), info.ClassType);
			Assert.Contains(info, dictionary.Classes.Cast<XPClassInfo>());
			Assert.Same(info, dictionary.QueryClassInfo(typeof(Plain)));
			Assert.Null(dictionary.QueryClassInfo("Tests", "Tests.Xpo.Missing"));
			Assert.Null(dictionary.QueryClassInfo("Tests", "Tests.Xpo.Missing"));
			// Plain is resolved once, and the Type query finds it already registered. The second
			// miss is answered from memory, so 1 + 1 = 2 resolver calls.
			Assert.Equal(2, dictionary.Resolved);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ValuesAreReadAndWrittenThroughTheMembers(bool fastAccessors) {
			// Runs the same checks with both accessor strategies. The flag is set back to true
			// afterwards.
			XpoDefault.UseFastAccessors = fastAccessors;
			try {
				XPClassInfo info = new ReflectionDictionary().QueryClassInfo(typeof(Shape));
				Shape shape = (Shape)info.CreateObject(Session.DefaultSession);
				Member(info, "Name").SetValue(shape, "box");
				Member(info, "secret").SetValue(shape, "told");
				Member(info, "Hidden").SetValue(shape, 8);
				Member(info, "Size.Width").SetValue(shape, 5);
				Member(info, "Size.Height").SetValue(shape, 6);
				// Writing the readonly field through its member is expected to leave 3 in place.
				Member(info, "Fixed").SetValue(shape, 9);
				Assert.Equal("box", shape.Name);
				Assert.Equal("told", Member(info, "secret").GetValue(shape));
				Assert.Equal(8, Member(info, "Hidden").GetValue(shape));
				Assert.Equal(5, shape.Size.Width);
				Assert.Equal(6, Member(info, "Size.Height").GetValue(shape));
				Assert.Equal(3, shape.Fixed);
				Assert.Null(Member(info, "Rank").GetValue(shape));
				Assert.Null(Member(info, "Created").GetValue(shape));
				shape.Rank = 2;
				Assert.Equal(2, Member(info, "Rank").GetValue(shape));
				Member(info, "Rank").SetValue(shape, null);
				Assert.Equal(-1, shape.Rank);
			} finally {
				XpoDefault.UseFastAccessors = true;
			}
		}

		[Fact]
		public void ObjectsAreCreatedThroughThePreferredConstructor() {
			ReflectionDictionary dictionary = new ReflectionDictionary();
			Session other = new Session();
			// Made keeps its initializer value, so the (Session, XPClassInfo) constructor is
			// preferred, and the object takes the session passed in.
			Shape shape = (Shape)dictionary.QueryClassInfo(typeof(Shape)).CreateObject(other);
			Assert.Equal("session and class info", shape.Made);
			Assert.Same(other, shape.Session);
			Assert.Same(other, ((Base)dictionary.QueryClassInfo(typeof(Declared)).CreateObject(other)).Session);
			// Simple is created only with the default session it reports itself. With another
			// session it is refused below.
			Assert.IsType<Plain>(dictionary.QueryClassInfo(typeof(Plain)).CreateObject(other));
			Assert.IsType<Simple>(dictionary.QueryClassInfo(typeof(Simple)).CreateObject(Session.DefaultSession));
			foreach(Type refused in new[] { typeof(Abstract), typeof(NoConstructor), typeof(Simple), typeof(NeedsOwnSession) })
				Assert.Throws<SessionCtorAbsentException>(() => dictionary.QueryClassInfo(refused).CreateObject(other));
			// NeedsOwnSession can be built only from an OwnSession. Mixing fails because its base
			// receives a new session rather than the one passed in.
			Assert.IsType<NeedsOwnSession>(dictionary.QueryClassInfo(typeof(NeedsOwnSession)).CreateObject(new OwnSession()));
			Assert.Throws<SessionMixingException>(() => dictionary.QueryClassInfo(typeof(Mixing)).CreateObject(other));
		}

		[Fact]
		public void DesignTimeListsThePersistentClassesOfTheRootsAssembly() {
			// Loading XpoDesignRoot makes its assembly the source of the listed persistent
			// classes. The names are sorted before the comparison.
			ServiceContainer services = new ServiceContainer();
			services.AddService(typeof(ITypeResolutionService), new TypeResolver());
			using(DesignSurface surface = new DesignSurface(services)) {
				surface.BeginLoad(typeof(XpoDesignRoot));
				var names = new DesignTimeReflection(surface).Classes.Cast<XPClassInfo>().Select(c => c.FullName);
				Assert.Equal(new[] { "Examples.Item", "Examples.Place" }, names.OrderBy(n => n));
			}
		}
	}
}
