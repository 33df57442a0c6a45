// Stand-in for MyNHibernateContrib.DbMgr (not served by any registry):
// one NHibernate session at a time for the current program, handing on to NHibernate.
using System.Collections.Generic;
using NHibernate;
using NHibernate.Cfg;

namespace MyNHibernateContrib {
	public static class DbMgr {
		private static Configuration configuration;
		private static ISessionFactory factory;
		private static ISession session;

		/// <summary>NHibernate's configuration, read from the program's config file (its hibernate-configuration section).</summary>
		public static Configuration Configuration {
			get { return configuration ?? (configuration = new Configuration().Configure()); }
		}

		/// <summary>The current session, opened (with a transaction) when first needed.</summary>
		public static ISession Session {
			get {
				if (session == null) {
					if (factory == null) factory = Configuration.BuildSessionFactory();
					session = factory.OpenSession();
					session.BeginTransaction();
				}
				return session;
			}
		}

		public static T Get<T>(object id) {
			return Session.Get<T>(id);
		}

		public static IList<T> GetList<T>() {
			return Session.CreateCriteria(typeof(T)).List<T>();
		}

		public static void Save(object entity) {
			Session.SaveOrUpdate(entity);
		}

		/// <summary>Commits the work of the current session so far.</summary>
		public static void Commit() {
			Session.GetCurrentTransaction().Commit();
			session.BeginTransaction();
		}

		/// <summary>Commits and ends the current session: what is got next is loaded afresh.</summary>
		public static void EndSession() {
			if (session == null) return;
			try {
				ITransaction transaction = session.GetCurrentTransaction();
				if (transaction != null && transaction.IsActive) transaction.Commit();
			} finally {
				session.Dispose();
				session = null;
			}
		}
	}
}
