using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MyNHibernateContrib;
using NAssess;
using NAssess.Evaluating;
using NAssess.FollowUp;
using NAssess.Reporting;
using NHibernate.Tool.hbm2ddl;

namespace TestNAssess {
	/// <summary>What every test class shares: the manager over the database, and a fresh database for each test.</summary>
	[TestClass]
	public abstract class TestBase {
		/// <summary>
		/// Embedded resource names are looked up under this namespace.
		/// </summary>
		protected const string DefaultNamespace = "TestNAssess";
		protected TestManager mgr;

		public TestContext TestContext { get; set; }

		/// <summary>A fresh database file in the test's deployment directory, with the tables of the mappings.</summary>
		[TestInitialize]
		public void InitializeDatabase() {
			mgr = new TestManager();
			string file = Path.Combine(TestContext.DeploymentDirectory, "NAssessTest.db");
			// The connection string is set before the file is deleted and the schema created, so
			// both act on this test's file.
			DbMgr.Configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionString, "Data Source=" + file);
			// File.Delete does not throw when the file is missing, as on the first test.
			File.Delete(file);
			// Create(false, true) runs the schema script against the database without printing it.
			new SchemaExport(DbMgr.Configuration).Create(false, true);
		}

		/// <summary>Ends the test's session, flushing nothing of a test that failed.</summary>
		[TestCleanup]
		public void EndSession() {
			// Clearing drops pending changes, so the commit in EndSession writes nothing of a
			// failed test.
			if (TestContext.CurrentTestOutcome != UnitTestOutcome.Passed) DbMgr.Session.Clear();
			DbMgr.EndSession();
		}

		protected static T GetOnlyItem<T>(IEnumerable<T> collection) {
			List<T> items = new List<T>(collection);
			Assert.AreEqual(1, items.Count, "Exactly one item was expected.");
			return items[0];
		}

		/// <summary>The manager a host program would give NAssess, over <see cref="DbMgr"/>.</summary>
		protected class TestManager : INAssessManager {
			public void Save(object entity) {
				DbMgr.Save(entity);
			}

			public Assessment GetAssessment(int assessmentId) {
				return DbMgr.Get<Assessment>(assessmentId);
			}

			public Evaluation GetEvaluation(int evaluationId) {
				return DbMgr.Get<Evaluation>(evaluationId);
			}

			public IEnumerable<Evaluation> GetDataSetEvaluations(int questionnaireId) {
				// Every evaluation is loaded and filtered in memory.
				foreach (Evaluation evaluation in DbMgr.GetList<Evaluation>()) {
					if (evaluation.IncludeInDataSet && evaluation.Questionnaire != null && evaluation.Questionnaire.Id == questionnaireId)
						yield return evaluation;
				}
			}

			public void SaveEvaluation(Evaluation evaluation) {
				DbMgr.Save(evaluation);
			}

			public IEnumerable<Study> GetStudies() {
				return DbMgr.GetList<Study>();
			}

			/// <summary>
			/// This returns the first incentive of the pool with no tracker, or null when none is
			/// left.
			/// </summary>
			public Incentive FindUnassignedIncentive(IncentiveCollection incentivePool) {
				foreach (Incentive incentive in DbMgr.GetList<Incentive>()) {
					if (incentivePool.Equals(incentive.Pool) && incentive.EventTracker == null) return incentive;
				}
				return null;
			}

			/// <summary>The address the participant gave as the "email" response of the tracked evaluation.</summary>
			public MailAddress GetMailAddressFor(EventTracker eventTracker) {
				// This cast throws if the "email" response is not a string. MailAddress throws on
				// a null or malformed address.
				return new MailAddress((string)eventTracker.EvaluationTracker.Evaluation.Responses["email"]);
			}
		}
	}
}
