/*
 * Keeps persistent-class metadata in two hashtables, one keyed by type name and one by type, and
 * builds entries on demand when a lookup misses. Name lookups that fail are cached with a sentinel
 * so they are not resolved again. Both QueryClassInfo overloads check without a lock, then check
 * again under the lock before resolving. DesignTimeReflection resolves types through the designer
 * host. When cached class types stop matching the host's, it clears both tables and rescans the
 * root component's assembly and every referenced assembly that leads to the IXPSimpleObject
 * assembly.
 */
using System;
using System.Collections;
using System.Data;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
	public class ReflectionDictionary : XPDictionary
	{
		/// <summary>
		/// Stored in classesByName for names that could not be resolved; Classes skips it and the
		/// final as cast in QueryClassInfo turns it into null.
		/// </summary>
		private static object NoTypeFound = new object();
		protected IDictionary classesByName = new Hashtable();
		protected IDictionary classesByType = new Hashtable();
		protected XPClassInfo ResolveClassInfoByType(Type classType)
		{
			// Returns null for non-persistent types, non-classes and IntermediateObject, so
			// callers must handle null.
			if (!XPClassInfo.IsPersistentObjectType(classType) || !classType.IsClass ||
				classType == typeof(IntermediateObject)) return null;
			return new ReflectionClassInfo(classType, this);
		}
		protected virtual XPClassInfo ResolveClassInfoByName(string assemblyName, string typeName)
		{
			if (assemblyName == null || assemblyName == string.Empty) return null;
			Type type = XPTypeActivator.GetType(assemblyName, typeName);
			if (type == null) return null;
			return ResolveClassInfoByType(type);
		}
		/// <summary>
		/// The key is the type name alone, so types with the same full name in different assemblies
		/// share one entry.
		/// </summary>
		protected string ClassKeyString(string assemblyName, string typeName)
		{
			return typeName;
		}
		public override System.Collections.ICollection Classes
		{
			get
			{
				ArrayList ret = new ArrayList();
				foreach (DictionaryEntry entry in classesByName)
				{
					if (entry.Value is XPClassInfo) ret.Add(entry.Value);
				}
				return ret;
			}
		}
		public override void AddClassInfo(XPClassInfo info)
		{
			classesByName[ClassKeyString(info.AssemblyName, info.FullName)] = info;
			// Add throws on a type that is already registered, while the indexer above silently
			// overwrites the name entry.
			if (info.ClassType != null) classesByType.Add(info.ClassType, info);
			base.AddClassInfo(info);
		}
		public override XPClassInfo QueryClassInfo(Type classType)
		{
			XPClassInfo classInfo = (XPClassInfo)classesByType[classType];
			if (classInfo != null)
				return classInfo;
			// Rechecking under the lock covers a type added by another thread between the first
			// read and taking the lock.
			lock (this)
			{
				classInfo = (XPClassInfo)classesByType[classType];
				if (classInfo != null)
					return classInfo;
				// A name entry with no type entry means a different type with this full name is
				// registered or the name is cached as NoTypeFound; both cases throw.
				if (classesByName[ClassKeyString(classType.Assembly.FullName, classType.FullName)] != null)
					throw new InvalidOperationException(Res.GetString("Metadata_SeveralClassesWithSameName", classType.Assembly.FullName, classType.FullName));
				return ResolveClassInfoByType(classType);
			}
		}
		public override XPClassInfo QueryClassInfo(string assemblyName, string className)
		{
			string name = ClassKeyString(assemblyName, className);
			object classInfo = classesByName[name];
			if (classInfo == null)
			{
				lock (this)
				{
					classInfo = classesByName[name];
					if (classInfo == null)
					{
						classInfo = ResolveClassInfoByName(assemblyName, className);
						if (classInfo == null)
						{
							classInfo = NoTypeFound;
							classesByName[name] = NoTypeFound;
						}
					}
				}
			}
			return classInfo as XPClassInfo;
		}
		private void ClearClasses()
		{
			classesByName = new Hashtable();
			classesByType = new Hashtable();
		}
	}
	public class DesignTimeReflection : ReflectionDictionary
	{
		IDesignerHost host;
		bool inited = false;
		Hashtable scannedAssemblies = new Hashtable();
		public DesignTimeReflection(IServiceProvider provider)
		{
			host = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
		}
		private bool Init(AssemblyName name)
		{
			Assembly asm;
			try
			{
				asm = Assembly.Load(name);
			}
			catch
			{
				return false;
			}
			// The assembly is marked false before its references are walked, so reference cycles
			// end the recursion.
			if (scannedAssemblies.Contains(asm))
				return (bool)scannedAssemblies[asm];
			scannedAssemblies.Add(asm, false);
			bool isOur = false;
			string assemblyXPObjectName = typeof(IXPSimpleObject).Assembly.GetName().Name;
			if (asm.GetName().Name == assemblyXPObjectName)
			{
				isOur = true;
			}
			else
			{
				foreach (AssemblyName reference in asm.GetReferencedAssemblies())
					if (Init(reference))
						isOur = true;
			}
			if (isOur)
			{
				foreach(Type type in asm.GetTypes())
				{
					// Uses the host's copy of each type so metadata matches the types the designer
					// has loaded.
					Type t = host.GetType(type.FullName);
					if (t != null)
						QueryClassInfo(t);
				}
			}
			scannedAssemblies[asm] = isOur;
			return isOur;
		}
		public override ICollection Classes
		{
			get
			{
				Init();
				return base.Classes;
			}
		}
		private void Init()
		{
			foreach(XPClassInfo cl in base.Classes)
			{
				// Any cached type that differs from the host's current type forces a full rescan
				// below.
				if (cl.ClassType != host.GetType(cl.ClassType.FullName))
				{
					inited = false;
					break;
				}
			}
			if (!inited && host.GetType(host.RootComponentClassName) != null)
			{
				classesByName.Clear();
				classesByType.Clear();
				inited = true;
				Init(host.GetType(host.RootComponentClassName).Assembly.GetName());
				// Clearing the scan record lets the next rescan read each assembly again.
				scannedAssemblies.Clear();
			}
		}
		protected override XPClassInfo ResolveClassInfoByName(string assemblyName, string typeName)
		{
			Init();
			Type type = host.GetType(typeName);
			if (type == null) return null;
			XPClassInfo xpClassInfo = (XPClassInfo)classesByName[ClassKeyString(type.Assembly.GetName().Name, typeName)];
			if (xpClassInfo != null) return xpClassInfo;
			return ResolveClassInfoByType(type);
		}
	}
}
