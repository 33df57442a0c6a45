// Stand-in for MyNHibernateContrib.DbMgr (not served by any registry):
// one NHibernate session at a time for the current program, handing on to NHibernate.
using System;
using System.Collections.Generic;

namespace MyNHibernateContrib {
	public static class DbMgr {
		public static T Get<T>(object id) {
			throw new NotImplementedException();
		}

		public static IList<T> GetList<T>() {
			throw new NotImplementedException();
		}

		public static void Save(object entity) {
			throw new NotImplementedException();
		}

		public static void Commit() {
			throw new NotImplementedException();
		}

		public static void EndSession() {
			throw new NotImplementedException();
		}
	}
}
