/*
 * Exercises how a follow-up study orders its events, including repeated ones, how it tracks a
 * completed evaluation through scheduled events and invitations, how it survives a database round
 * trip, and how its invitation emails are renamed. Most tests build a study either by hand or from
 * FollowUpTestHelper.CreateConfiguration, which has three events with the second one repeating.
 * GetEvent and TotalEventIterations count every repeat as its own iteration. The persistence test
 * relies on the inherited mgr and on DbMgr's session.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Net.Mail;
using NAssess;
using NAssess.Evaluating;
using NAssess.FollowUp;
using MyNHibernateContrib;
using log4net.Config;
using log4net;

namespace TestNAssess.FollowUp {
	[TestClass]
	public class StudyTest : TestBase {
		[TestMethod]
		public void EventsTest() {
			Study s = new FollowUpStudy();
			Assert.AreEqual(0, s.Events.Count);
			StudyEvent[] events = new StudyEvent[5];
			for (int i = 0; i < events.Length; i++) {
				Assert.AreEqual(i, s.Events.Count);
				events[i] = new StudyEvent();
				s.Events.Add(events[i]);
				Assert.AreSame(events[i], s.Events[i]);
			}
		}

		/// <summary>
		/// Generates a complex repeating study events collection.
		/// The events collection is never empty, and the events have
		/// varying repeat counts.
		/// </summary>
		static List<StudyEvent> GenerateComplexRepeatingEvents(Study s) {
			// With 10 events, Repeats is i for the first five (0..4) and 10 - i for the rest
			// (5..1). That gives (1+2+3+4+5) + (6+5+4+3+2) = 35 list entries in GetEvent order.
			StudyEvent[] events = new StudyEvent[10];
			// Each event appears (Repeats + 1) times in the returned list.
			List<StudyEvent> allevents = new List<StudyEvent>();
			for (int i = 0; i < events.Length; i++) {
				s.Events.Add(events[i] = new StudyEvent());
				events[i].Repeats = i < events.Length / 2 ? i : events.Length - i;
				for (int j = 0; j <= events[i].Repeats; j++) {
					allevents.Add(events[i]);
				}
			}
			return allevents;
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentOutOfRangeException))]
		public void GetEventOutOfRangeTest() {
			// An empty study has no iterations, so even index 0 must be rejected.
			Study s = new FollowUpStudy();
			s.GetEvent(0);
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentOutOfRangeException))]
		public void GetEventRepeatingOutOfRangeTest() {
			Study s = new FollowUpStudy();
			// The list length is one past the last valid iteration index (35 here), so GetEvent
			// must throw for it.
			List<StudyEvent> events = GenerateComplexRepeatingEvents(s);
			s.GetEvent(events.Count);
		}

		[TestMethod]
		public void TotalEventIterationsRepeatingTest() {
			Study s = new FollowUpStudy();
			List<StudyEvent> events = GenerateComplexRepeatingEvents(s);
			// TotalEventIterations must equal the sum of (Repeats + 1) over all events, which is
			// 35 for the generated set.
			Assert.AreEqual(events.Count, s.TotalEventIterations);
		}

		[TestMethod]
		public void GetEventNoRepeatingTest() {
			// With no repeats, iteration indexes map one to one onto Events.
			Study s = new FollowUpStudy();
			StudyEvent[] events = new StudyEvent[5];
			for (int i = 0; i < events.Length; i++) {
				s.Events.Add(events[i] = new StudyEvent());
			}
			for (int i = 0; i < events.Length; i++) {
				Assert.AreSame(events[i], s.GetEvent(i));
			}
		}

		[TestMethod]
		public void GetEventRepeatingTest() {
			Study s = new FollowUpStudy();
			List<StudyEvent> events = GenerateComplexRepeatingEvents(s);
			// Each index must give the event whose block of Repeats + 1 entries it falls in, so
			// entries 0 to 34 walk through all ten events in order.
			for (int i = 0; i < events.Count; i++) {
				Assert.AreSame(events[i], s.GetEvent(i), "Failed when requesting event {0}.", i);
			}
		}

		[TestMethod]
		public void GetEventRepeating2Test() {
			Study s = FollowUpTestHelper.CreateConfiguration();
			// The expected sequence implies the helper's second event has Repeats = 3, giving four
			// entries between the single first and third events.
			List<StudyEvent> events = new List<StudyEvent>(new StudyEvent[] {
				s.Events[0],
				s.Events[1], s.Events[1], s.Events[1], s.Events[1],
				s.Events[2]
			});
			for (int i = 0; i < events.Count; i++) {
				Assert.AreSame(events[i], s.GetEvent(i), "Failed when requesting event {0}.", i);
			}
		}

		[TestMethod]
		public void TrackAddsFirstEventTest() {
			Study s = new FollowUpStudy();
			StudyEvent firstEvent = new StudyEvent();
			s.Events.Add(firstEvent);
			Evaluation eval = new Evaluation();
			eval.Responses["qualifies"] = "y";
			eval.IsCompleted = true;
			// The study has one event with no configured wait, and Track schedules it at once.
			// That event becomes the active one.
			EvaluationTracker tracker = s.Track(eval);
			Assert.AreEqual(1, tracker.TrackedEvents.Count, "First event has not been scheduled.");
			Assert.AreSame(firstEvent, tracker.TrackedEvents[0].StudyEvent, "Incorrect first event.");
			Assert.AreSame(tracker.TrackedEvents[0], tracker.ActiveEvent);
		}

		[TestMethod]
		public void ScheduledReminderTest() {
			Study s = FollowUpTestHelper.CreateConfiguration();
			Evaluation eval = new Evaluation();
			eval.Responses["qualifies"] = "y";
			eval.IsCompleted = true;
			// Right after completion the first event's wait time hasn't passed, so nothing is
			// active and no invite is due yet.
			EvaluationTracker tracker = s.Track(eval);
			Assert.IsNull(tracker.ActiveEvent, "The event should not have been activated yet.");
			Assert.IsFalse(tracker.TrackedEvents[0].InviteShouldBeSent);
			// now let's back up in time to when the first event should have started.
			eval.EndDate -= s.Events[0].WaitTime + TimeSpan.FromHours(1);
			Assert.IsNotNull(tracker.ActiveEvent, "The event should have started by now.");
			Assert.IsTrue(tracker.ActiveEvent.InviteShouldBeSent);
			// Sending the invite clears InviteShouldBeSent, stamps LastInviteSentDate with the
			// current time (checked within five seconds) and counts one invite.
			tracker.ActiveEvent.SendInvite(new MailAddress("participant@mail.example"), new Uri("http://somestudy.example"));
			Assert.IsFalse(tracker.ActiveEvent.InviteShouldBeSent);
			Assert.IsTrue(DateTime.Now - tracker.ActiveEvent.LastInviteSentDate < TimeSpan.FromSeconds(5));
			Assert.AreEqual(1, tracker.ActiveEvent.InvitesSent);
		}

		[TestMethod]
		public void ResponseToEventTest() {
			Study s = FollowUpTestHelper.CreateConfiguration();
			Evaluation eval = new Evaluation();
			eval.Responses["qualifies"] = "y";
			// The evaluation is not marked completed here. Only its end date, set to one hour past
			// the first event's wait time, is needed for Track to activate the first event.
			eval.EndDate = DateTime.Now - s.Events[0].WaitTime - TimeSpan.FromHours(1);
			EvaluationTracker tracker = s.Track(eval);
			Assert.IsNotNull(tracker.ActiveEvent);
			// begin the first event
			Evaluation evaluationPage;
			Assert.IsFalse(tracker.TrackedEvents[0].RespondedDate.HasValue);
			// Start records the response date, moves the tracker to InProgress and returns an
			// evaluation for the event's questionnaire. Completing that evaluation marks the
			// tracked event Completed.
			evaluationPage = tracker.ActiveEvent.Start();
			// make sure this event is being tracked and has been recorded as being responded to.
			Assert.IsTrue(tracker.TrackedEvents[0].RespondedDate.HasValue);
			Assert.AreEqual(EventTrackerState.InProgress, tracker.TrackedEvents[0].State);
			// compare to the questionnaire that the event has.
			Assert.AreSame(s.Events[0].Questionnaire, evaluationPage.Questionnaire);
			// now complete the event
			evaluationPage.IsCompleted = true;
			// check that the event has been completed properly.
			Assert.AreEqual(EventTrackerState.Completed, tracker.TrackedEvents[0].State);
			// now check that the second event was activated properly and respond to it.
			Assert.AreEqual(2, tracker.TrackedEvents.Count);
			Assert.AreSame(tracker.ActiveEvent, tracker.TrackedEvents[1]);
			// The second event runs Repeats + 1 times, and each run occupies its own tracked
			// entry, at indexes 1 through 4 for the helper configuration.
			for (int i = 1; i <= s.Events[1].Repeats + 1; i++) {
				evaluationPage = tracker.ActiveEvent.Start();
				Assert.IsTrue(tracker.TrackedEvents[i].RespondedDate.HasValue);
				Assert.AreEqual(EventTrackerState.InProgress, tracker.TrackedEvents[i].State);
				Assert.AreSame(s.Events[1].Questionnaire, evaluationPage.Questionnaire);
				evaluationPage.IsCompleted = true;
				Assert.AreEqual(EventTrackerState.Completed, tracker.TrackedEvents[i].State);
			}
			// now check that the study has been completed.
			Assert.IsNull(tracker.ActiveEvent);
			// After the repeats, a sixth tracked entry exists for the third event, yet ActiveEvent
			// stays null.
			Assert.AreEqual(6, tracker.TrackedEvents.Count);
			Assert.AreSame(s.Events[2], tracker.TrackedEvents[5].StudyEvent);
		}

		[TestMethod]
		public void StudyPersistenceTest() {
			Study s = new FollowUpStudy();
			s.Name = "some test name";
			s.Description = "some description";
			s.StartDate = DateTime.Parse("4/1/2000");
			s.EndDate = s.StartDate.Value.AddYears(2);
			s.IsExclusive = true;
			s.Priority = 5;

			StudyEvent sevent = new StudyEvent();
			sevent.Repeats = 1;
			s.Events.Add(sevent);

			StudyEvent sevent2 = new StudyEvent();
			sevent2.Repeats = 2;
			s.Events.Add(sevent2);

			EvaluationTracker tracker = new EvaluationTracker();
			s.Trackers.Add(tracker);

			EvaluationTracker tracker2 = new EvaluationTracker();
			s.Trackers.Add(tracker2);

			IncentiveCollection coll = new IncentiveCollection();
			string key = "some pool";
			s.IncentivePools.Add(key, coll);

			mgr.Save(s);

			// Ending the session makes the following Get come from a new session, so the
			// assertions compare against what was stored.
			DbMgr.EndSession();

			Study s2 = DbMgr.Get<NAssess.FollowUp.Study>(s.Id);
			Assert.AreEqual(s.Name, s2.Name);
			Assert.AreEqual(s.Description, s2.Description);
			Assert.AreEqual(s.StartDate, s2.StartDate);
			Assert.AreEqual(s.EndDate, s2.EndDate);
			Assert.AreEqual(s.IsExclusive, s2.IsExclusive);
			Assert.AreEqual(s.Priority, s2.Priority);
			Assert.AreEqual(s.Events.Count, s2.Events.Count);
			Assert.AreEqual(sevent.Repeats, s2.Events[0].Repeats);
			Assert.AreEqual(sevent2.Repeats, s2.Events[1].Repeats);
			Assert.AreEqual(s.Trackers.Count, s2.Trackers.Count);
			// Tracker order isn't asserted, so each reloaded tracker only has to match one of the
			// two saved ids.
			foreach (EvaluationTracker returnedTracker in s2.Trackers) {
				Assert.IsTrue(returnedTracker.Id == tracker.Id || returnedTracker.Id == tracker2.Id);
			}
			Assert.AreEqual(s.IncentivePools.Count, s2.IncentivePools.Count, "Incentive pools were not properly persisted.");
			Assert.IsTrue(s2.IncentivePools.Contains(new KeyValuePair<string, IncentiveCollection>(key, coll)));
		}

		[TestMethod]
		public void RenameInvitationEmailTest() {
			Study s = FollowUpTestHelper.CreateConfiguration();
			InvitationEmail only = s.InvitationEmails["only"];
			InvitationEmail reminder = new InvitationEmail();
			s.InvitationEmails["reminder"] = reminder;
			// Renaming to a name already used by another email of the study must throw
			// ArgumentException and leave both dictionary entries as they were.
			try {
				reminder.Name = "only";
				Assert.Fail("An email took the name of another email of the study.");
			} catch (ArgumentException) {
			}
			Assert.AreSame(only, s.InvitationEmails["only"]);
			Assert.AreSame(reminder, s.InvitationEmails["reminder"]);
			// Renaming to an unused name succeeds. The email keeps its Study back-reference and
			// the study still holds exactly two emails.
			reminder.Name = "second";
			Assert.AreEqual("second", reminder.Name);
			Assert.AreSame(s, reminder.Study);
			Assert.AreEqual(2, s.InvitationEmails.Count);
		}
	}
}
