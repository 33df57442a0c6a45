/*
 * Tests incentives handed out by follow-up study events, against TestBase's fresh database and its
 * manager mgr. CompleteFirstEvent builds the shared study configuration, attaches a pool to its
 * first event, takes one participant through that event and saves pool and study. The tests then
 * send or assign incentives and check what was stored, reloading it after DbMgr.EndSession.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MyNHibernateContrib;
using NAssess.Evaluating;
using NAssess.FollowUp;

namespace TestNAssess.FollowUp {
	[TestClass]
	public class IncentiveTest : TestBase {
		static IncentiveCollection CreatePool(IncentiveStyles style, params Incentive[] incentives) {
			IncentiveCollection pool = new IncentiveCollection();
			pool.Style = style;
			pool.Email = new IncentiveEmail();
			pool.Email.From = new MailAddress("study@nassess.example");
			pool.Email.Subject = "Thank you";
			// {0} and {1} are format placeholders; the incentives given are added to the pool in
			// order.
			pool.Email.Body = "Dear {0}, your gift code is {1}.";
			foreach (Incentive incentive in incentives) pool.Incentives.Add(incentive);
			return pool;
		}

		/// <summary>Tracks a participant through the first event of a study that rewards it from the pool, and saves it all.</summary>
		EventTracker CompleteFirstEvent(IncentiveCollection pool) {
			Study s = FollowUpTestHelper.CreateConfiguration();
			s.Events[0].ParticipatingIncentives = pool;
			XmlDocument codebook = new XmlDocument();
			codebook.LoadXml(NerdBank.Tools.EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace));
			s.Events[0].Questionnaire.Codebook = new Ddi(codebook);
			s.IncentivePools["reward"] = pool;
			EventTracker tracker = TrackParticipant(s);
			Evaluation answers = tracker.Start();
			answers.IsCompleted = true;
			mgr.Save(pool);
			mgr.Save(s);
			return tracker;
		}

		static EventTracker TrackParticipant(Study s) {
			Evaluation eval = new Evaluation();
			// TestManager.GetMailAddressFor reads the "email" response, so any mail for this
			// participant is sent there.
			eval.Responses["qualifies"] = "y";
			eval.Responses["email"] = "participant@mail.example";
			// Ending the evaluation one hour beyond the first event's wait time (seven days in
			// this configuration) makes that event due now.
			eval.EndDate = DateTime.Now - s.Events[0].WaitTime - TimeSpan.FromHours(1);
			return s.Track(eval).ActiveEvent;
		}

		[TestMethod]
		public void DigitalIncentiveSentOnceTest() {
			// A fresh GUID in "N" form (32 hex digits) makes the code unique, so the mail log can
			// be searched for this test's message alone.
			string code = "GIFT-" + Guid.NewGuid().ToString("N");
			AmazonIncentive gift = new AmazonIncentive();
			gift.Code = code;
			EventTracker tracker = CompleteFirstEvent(CreatePool(IncentiveStyles.Guaranteed, gift));
			Assert.AreSame(gift, tracker.SendParticipationIncentiveIfAppropriate(mgr));
			Assert.IsNull(tracker.SendParticipationIncentiveIfAppropriate(mgr), "A second incentive was sent.");
			// Ending the session commits and drops the loaded objects, so the Get below reads the
			// assignment back from the database.
			DbMgr.EndSession();
			Assert.AreEqual(tracker.Id, DbMgr.Get<Incentive>(gift.Id).EventTracker.Id);
			string log = Environment.GetEnvironmentVariable("NASSESS_SMTP_LOG");
			string mail = "";
			// The mail may reach the log some time after it is sent, so the log is reread up to 50
			// times, 100 ms apart, for about five seconds. FileShare.ReadWrite lets the file open
			// while its writer still holds it.
			for (int i = 0; i < 50 && !mail.Contains(code); i++, Thread.Sleep(100)) {
				using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					mail = reader.ReadToEnd();
			}
			// Splitting on the code gives one more piece than there are occurrences, so this
			// checks the code appears exactly once.
			Assert.AreEqual(1, mail.Split(new string[] { code }, StringSplitOptions.None).Length - 1, "The code should arrive once.");
			StringAssert.Contains(mail, "To: participant@mail.example");
		}

		[TestMethod]
		public void OnlyWhileIncentivesLastTest() {
			AmazonIncentive gift = new AmazonIncentive();
			gift.Code = "LAST-" + Guid.NewGuid().ToString("N");
			EventTracker tracker = CompleteFirstEvent(CreatePool(IncentiveStyles.Guaranteed, gift));
			tracker.StudyEvent.OnlyWhileIncentivesLast = true;
			// The second participant is tracked while the gift is still free. Once the first
			// participant takes the only gift, the event must refuse to start.
			EventTracker next = TrackParticipant(tracker.Study);
			tracker.SendParticipationIncentiveIfAppropriate(mgr);
			Assert.ThrowsException<InvalidOperationException>(() => next.Start(), "The event should close once its pool is used up.");
		}

		[TestMethod]
		public void LotteryPoolTest() {
			IncentiveCollection pool = CreatePool(IncentiveStyles.Lottery);
			EventTracker tracker = CompleteFirstEvent(pool);
			// A lottery pool sends nothing at once and assigns no incentive; the tracker is only
			// linked to the pool, as the reload shows.
			Assert.IsNull(tracker.SendParticipationIncentiveIfAppropriate(mgr));
			Assert.AreEqual(0, tracker.Incentives.Count);
			DbMgr.EndSession();
			Assert.AreEqual(pool.Id, DbMgr.Get<EventTracker>(tracker.Id).LotteryPool.Id);
		}

		[TestMethod]
		public void StockIncentiveShippingAddressTest() {
			StockIncentive mug = new StockIncentive();
			IncentiveCollection pool = CreatePool(IncentiveStyles.Guaranteed, mug);
			EventTracker tracker = CompleteFirstEvent(pool);
			// The stock incentive is assigned together with the shipping address given, which must
			// survive the reload.
			Assert.AreSame(mug, tracker.AssignStockIncentive("1 Main St, Springfield", pool, mgr));
			Assert.IsTrue(tracker.Incentives.Contains(mug));
			DbMgr.EndSession();
			Assert.AreEqual("1 Main St, Springfield", DbMgr.Get<StockIncentive>(mug.Id).ShippingAddress);
		}

		[TestMethod]
		public void EmptyPoolTest() {
			IncentiveCollection pool = CreatePool(IncentiveStyles.Guaranteed);
			EventTracker tracker = CompleteFirstEvent(pool);
			// A guaranteed pool with no incentive left must refuse the send with
			// InvalidOperationException.
			Assert.ThrowsException<InvalidOperationException>(() => tracker.SendDigitalIncentive(pool, mgr));
		}
	}
}
