/*
 * Round-trips an EvaluationTracker through the store. The tracker is attached to a new Evaluation
 * and given one EventTracker for a new StudyEvent, then saved through mgr. It is reloaded by id in
 * a new session and compared field by field.
 */
namespace TestNAssess.FollowUp
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using NAssess.Evaluating;
    using NAssess.FollowUp;

    [TestClass()]
    public class EvaluationTrackerTest : TestBase
    {
        [TestMethod()]
        public void EvaluationTrackerPersistenceTest()
        {
            EvaluationTracker save = new EvaluationTracker();

            save.IsClosed = true;
            
            NAssess.Evaluating.Evaluation eval = new NAssess.Evaluating.Evaluation();

            eval.FollowUps.Add(save);
            // Adding the tracker to FollowUps sets its Evaluation back-reference.
            Assert.AreSame(eval, save.Evaluation);
            
            StudyEvent studyEvent = new StudyEvent();

            EventTracker eventTracker = new EventTracker(studyEvent);
            save.TrackedEvents.Add(eventTracker);

            mgr.Save(save);
            MyNHibernateContrib.DbMgr.EndSession();

            // Only the tracker was saved, so the matching Evaluation id and tracked event show the
            // related objects were stored with it.
            EvaluationTracker result = MyNHibernateContrib.DbMgr.Get<EvaluationTracker>(save.Id);

            Assert.AreEqual(save.Id, result.Id);
            Assert.AreEqual(save.IsClosed, result.IsClosed);
            Assert.AreEqual(save.TrackedEvents.Count, result.TrackedEvents.Count);
            Assert.AreEqual(save.TrackedEvents[0].Id, result.TrackedEvents[0].Id);
            Assert.AreEqual(save.Evaluation.Id, result.Evaluation.Id);

        }

    }
}
