using System;
using System.Collections.Generic;
using System.Net.Mail;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MyNHibernateContrib;
using NAssess;
using NAssess.Evaluating;
using NAssess.FollowUp;
using NAssess.Reporting;

namespace TestNAssess {
	/// <summary>What every test class shares: the manager over the database, and a fresh database for each test.</summary>
	[TestClass]
	public abstract class TestBase {
		protected const string DefaultNamespace = "TestNAssess";
		protected TestManager mgr;

		public TestContext TestContext { get; set; }

		[TestInitialize]
		public void InitializeDatabase() {
			mgr = new TestManager();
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

			public Incentive FindUnassignedIncentive(IncentiveCollection incentivePool) {
				throw new NotImplementedException();
			}

			public MailAddress GetMailAddressFor(EventTracker eventTracker) {
				throw new NotImplementedException();
			}
		}
	}
}
