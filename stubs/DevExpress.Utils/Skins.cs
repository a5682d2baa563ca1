// Stand-in for the UI toolkit's skinning engine: a skin manager that keeps the registered skins by
// name, and a creator that loads a skin's XML from the assembly that ships it. No skin is painted.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using DevExpress.Skins.Info;

namespace DevExpress.Skins.Info {
	/// <summary>Describes a skin whose XML is the embedded resource prefix + xml name.</summary>
	public class SkinXmlCreator {
		private readonly string resourcePrefix;
		private readonly Assembly assembly;
		private readonly string xmlName;
		public SkinXmlCreator(string skinName, string resourcePrefix, Assembly assembly, string xmlName) {
			SkinName = skinName;
			this.resourcePrefix = resourcePrefix;
			this.assembly = assembly;
			this.xmlName = xmlName;
		}
		public string SkinName { get; private set; }
		public XmlDocument LoadXml() {
			string name = resourcePrefix + xmlName;
			using(Stream stream = assembly.GetManifestResourceStream(name)) {
				if(stream == null)
					throw new FileNotFoundException("No resource " + name + " in " + assembly.GetName().Name);
				XmlDocument document = new XmlDocument();
				document.Load(stream);
				return document;
			}
		}
	}
}

namespace DevExpress.Skins {
	public class SkinManager {
		private static readonly SkinManager defaultManager = new SkinManager();
		private readonly Dictionary<string, SkinXmlCreator> skins = new Dictionary<string, SkinXmlCreator>();
		public static SkinManager Default {
			get { return defaultManager; }
		}
		public void RegisterSkin(SkinXmlCreator creator) {
			skins[creator.SkinName] = creator;
		}
		public IDictionary<string, SkinXmlCreator> Skins {
			get { return skins; }
		}
	}
}
