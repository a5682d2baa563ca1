// Stand-ins for the storage engine's Session, IDataLayer and ObjectChangeEventArgs, compiled into
// DevExpress.Xpo. The engine is not here: a session only tells objects apart by where they live.
using System;

namespace DevExpress.Xpo {
	public class Session {
		private static readonly Session defaultSession = new Session();
		public static Session DefaultSession {
			get { return defaultSession; }
		}
	}
	public interface IDataLayer {
	}
	public class ObjectChangeEventArgs : EventArgs {
	}
}
