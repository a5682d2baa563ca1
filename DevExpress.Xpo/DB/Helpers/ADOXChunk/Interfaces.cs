/*
 * Declares a late-bound COM interface whose one Create call takes a connection string, plus small
 * contracts for a test data layer that can clear its database, object-change notification, session
 * access and getting or setting a value on a given object.
 */
namespace DevExpress.Xpo.DB.Helpers.ADOXChunk {
	using System.Runtime.InteropServices;

	[ComImport()]
	[Guid("00000603-0000-0010-8000-00AA006D2EA4")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FLicensed)]
	public interface CatalogInt {
		/// <summary>
		/// Calls go through IDispatch by this dispatch id, so the id must match the COM object's
		/// member; the method name does not matter.
		/// </summary>
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Create([In] string connectString);
	}
}
namespace DevExpress.Xpo.Helpers {
	public interface IDataLayerForTests : IDataLayer, System.IDisposable {
		void ClearDatabase();
	}
	public interface IObjectChange { 
		void OnObjectChanged(object sender, ObjectChangeEventArgs args);
	}
	public interface ISessionProvider {
		Session Session { get; }
	}
}
namespace DevExpress.Xpo.Metadata {
	public delegate void ClassInfoEventHandler(object sender, ClassInfoEventArgs e);

	public interface IFieldAccessor {
		void SetValue(object theObject, object value);
		object GetValue(object theObject);
	}
}
