/*
 * MSTest unit tests for Assessment, each building a fresh instance and checking one behavior:
 * template storage per UI culture, default and bounded participant and evaluation limits, the
 * preconditions of ProduceReport, and a round trip through persistence. Report templates come from
 * the embedded report.xml and report-culture.xml resources, resolved against DefaultNamespace from
 * TestBase. Persistence relies on mgr and DbMgr from that base class, and the test that uses them
 * expects an otherwise empty store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using MyNHibernateContrib;

using NAssess;
using NAssess.Evaluating;
using NAssess.Reporting;

using NerdBank;
using NerdBank.Tools;
using TestNAssess;

namespace TestNAssess.Reporting {
    /// <summary>
    ///This is a test class for NAssess.Reporting.AssessmentTest and is intended
    ///to contain all NAssess.Reporting.AssessmentTest Unit Tests
    ///</summary>
    [TestClass()]
    public class AssessmentTest : TestBase {
        [TestMethod()]
        public void TemplateTest()
        {
            // A brand-new assessment has no questionnaire yet; that link is only made later by
            // adding the assessment to a questionnaire's Assessments list.
            Assessment target = new Assessment();
            Assert.IsNull(target.Questionnaire);
            XmlDocument xmldoc = new XmlDocument();
            // Parsing the template from an embedded resource keeps the test free of file paths;
            // the ReportTemplate is then built from the loaded XmlDocument.
            xmldoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
            ReportTemplate expected = new ReportTemplate(xmldoc);
            target.Template = expected;
            // The getter is expected to hand back the same template that was set, so this passes
            // even if ReportTemplate only has reference equality.
            Assert.AreEqual(expected, target.Template, "NAssess.Reporting.Assessment.Template was not set correctly.");
        }

        [TestMethod()]
        public void TemplateMulticulturalTest() {
            Assessment target = new Assessment();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
            ReportTemplate expectedENUS = new ReportTemplate(xmldoc);
            XmlDocument xmldoc2 = new XmlDocument();
            xmldoc2.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report-culture.xml", DefaultNamespace));
            ReportTemplate expectedESMX = new ReportTemplate(xmldoc2);

            // The thread's UI culture is saved so the finally block can restore it; otherwise
            // es-MX would leak into later tests on the same thread.
            CultureInfo originalCulture = Thread.CurrentThread.CurrentUICulture;
            try {

                //Assert that both English and Spanish templates can both exist at once.
                target.Template = expectedENUS;
                Assert.AreEqual(expectedENUS, target.Template);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("es-MX");
                // With the UI culture now es-MX, this assignment is expected to sit beside the
                // first template, not overwrite it.
                target.Template = expectedESMX;
                Assert.AreEqual(expectedESMX, target.Template);

                //verify that the correct templates are recalled for the given cultures.
                Thread.CurrentThread.CurrentUICulture = originalCulture;
                // Back under the original culture, the first template must come back even though
                // the Spanish one was set last.
                Assert.AreEqual(expectedENUS, target.Template);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("es-MX");
                Assert.AreEqual(expectedESMX, target.Template);
            } finally {
                //guarantee the original culture is restored.
                Thread.CurrentThread.CurrentUICulture = originalCulture;
            }
        }

        [TestMethod()]
        public void DefaultLimitsTest()
        {
            Assessment target = new Assessment();
            // With no setters called, both maximums must already be at least one, so a fresh
            // assessment is usable without any configuration.
            Assert.IsFalse(target.MaxEvalsPerParticipant < 1, "Maximum evaluations per participant is less than one.");
            Assert.IsFalse(target.MaxParticipants < 1, "Maximum participants is less thanone.");
        }

        [TestMethod()]
        public void MinParticipantsTest()
        {
            Assessment target = new Assessment();
            int expected = 2;
            // The maximum is raised first because a minimum above the current maximum is rejected;
            // the default maximum is only known to be at least one, so setting the minimum to 2
            // first could throw.
            target.MaxParticipants = 5;
            target.MinParticipants = expected;
            Assert.AreEqual(expected, target.MinParticipants, "NAssess.Reporting.Assessment.MinParticipants was not set correctly.");
        }

        [TestMethod()]
        public void MinEvalsPerParticipantTest()
        {
            Assessment target = new Assessment();
            int expected = 2;
            // Same ordering as the participant case: lift the maximum to 5 so a minimum of 2 stays
            // within range.
            target.MaxEvalsPerParticipant = 5;
            target.MinEvalsPerParticipant = expected;
            Assert.AreEqual(expected, target.MinEvalsPerParticipant, "NAssess.Reporting.Assessment.MinEvalsPerParticipant was not set correctly.");
        }

        [TestMethod()]
        public void MaxParticipantsTest()
        {
            Assessment target = new Assessment();
            int expected = 5;
            // A maximum of 5 is above the default minimum, so this setter is not expected to trip
            // the min-versus-max check.
            target.MaxParticipants = expected;
            Assert.AreEqual(expected, target.MaxParticipants, "NAssess.Reporting.Assessment.MaxParticipants was not set correctly.");
        }

        [TestMethod()]
        public void MaxEvalsPerParticipantTest()
        {
            Assessment target = new Assessment();
            int expected = 5;
            target.MaxEvalsPerParticipant = expected;
            Assert.AreEqual(expected, target.MaxEvalsPerParticipant, "NAssess.Reporting.Assessment.MaxEvalsPerParticipant was not set correctly.");
        }

        /// <summary>
        ///A test for MaxParticipants
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MaxParticipantsBelowMinTest()
        {
            Assessment target = new Assessment();
            // The minimum is set first, so the following maximum of 1 falls below it and the
            // setter must throw ArgumentOutOfRangeException.
            target.MinParticipants = 2;
            target.MaxParticipants = 1;
        }

        /// <summary>
        ///A test for MinParticipants
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MinParticipantsAboveMaxTest()
        {
            Assessment target = new Assessment();
            // The reverse order: the maximum is fixed at 4, then a minimum of 6 exceeds it and
            // must be rejected.
            target.MaxParticipants = 4;
            target.MinParticipants = 6;
        }

        /// <summary>
        ///A test for MaxEvalsPerParticipant
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MaxEvalsPerParticipantsBelowMinTest()
        {
            Assessment target = new Assessment();
            // The same min-before-max rule, applied to the evaluations-per-participant pair.
            target.MinEvalsPerParticipant = 2;
            target.MaxEvalsPerParticipant = 1;
        }

        /// <summary>
        ///A test for MinEvalsPerParticipant
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MinEvalsPerParticipantsAboveMaxTest()
        {
            Assessment target = new Assessment();
            // A minimum of 6 above a maximum of 4 must throw for the evaluation limits too.
            target.MaxEvalsPerParticipant = 4;
            target.MinEvalsPerParticipant = 6;
        }

        /// <summary>
        ///A test for MinParticipants
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MinParticipantsBelow1Test()
        {
            Assessment target = new Assessment();
            // Zero is below the lower bound of one, so this throws even though it is below every
            // maximum.
            target.MinParticipants = 0;
        }

        /// <summary>
        ///A test for MinEvalsPerParticipant
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void MinEvalsBelow1Test()
        {
            Assessment target = new Assessment();
            // Evaluations per participant share the same floor of one.
            target.MinEvalsPerParticipant = 0;
        }

        /// <summary>
        ///A test for ProduceReport
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ProduceReportWithoutTemplateTest()
        {
            Assessment target = new Assessment();
            Questionnaire questionnaire = new Questionnaire();
            questionnaire.Assessments.Add(target); // sets target's Questionnaire property too.
            // A questionnaire is attached but no template has been set, so producing a report must
            // throw InvalidOperationException.
            target.ProduceReport();
        }

        /// <summary>
        ///A test for ProduceReport
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(InvalidOperationException))]
        public void ProduceReportWithoutQuestionnaireTest()
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
            ReportTemplate expected = new ReportTemplate(xmldoc);
            Assessment target = new Assessment();
            // Here the template is present but the assessment was never added to a questionnaire,
            // which must also throw InvalidOperationException.
            target.Template = expected;
            target.ProduceReport();
        }

        /// <summary>
        ///A test for ProduceReport
        ///</summary>
        [TestMethod()]
        public void ProduceReportTest()
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
            ReportTemplate reportTemplate = new ReportTemplate(xmldoc);
            Assessment assessment = new Assessment();
            assessment.Name = "test assessment";
            // Both preconditions are met here: a template is set and, on the next lines, the
            // assessment is added to a questionnaire, so ProduceReport is expected to return a
            // report.
            assessment.Template = reportTemplate;
            Questionnaire questionnaire = new Questionnaire();
            questionnaire.Assessments.Add(assessment);
            Report actual = assessment.ProduceReport();
            Assert.IsNotNull(actual);
        }

        /// <summary>
        ///A test for Persistance
        ///</summary>
        [TestMethod()]
        public void AssessmentPersistanceTest()
        {
            Assessment assessment = new Assessment();
            assessment.Name = "some name";
            assessment.Description = "some description";
            // A non-default culture is used so the round trip shows PrimaryCulture is actually
            // stored and not just defaulted on reload.
            assessment.PrimaryCulture = CultureInfo.GetCultureInfo("es-MX");
            assessment.AllowGuestQuestionnaires = true;
            // Only the maximums are set; 3 and 5 stay above the default minimums, so no range
            // check fires.
            assessment.MaxParticipants = 3;
            assessment.MaxEvalsPerParticipant = 5;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Reporting/report.xml", DefaultNamespace));
            ReportTemplate originalTemplate = new ReportTemplate(xmldoc);
            assessment.Template = originalTemplate;
            mgr.Save(assessment);
            // Dropping the local reference and ending the session means the assertions below check
            // the object read back through DbMgr, not the one built above.
            assessment = null; 
            DbMgr.EndSession();

            IList<Assessment> allAssessments = DbMgr.GetList<Assessment>();
            // Exactly one row is expected, so the store must hold no other assessments when the
            // test starts.
            Assert.AreEqual(1, allAssessments.Count);
            assessment = allAssessments[0];
            Assert.AreEqual("some name", assessment.Name);
            Assert.AreEqual("some description", assessment.Description);
            Assert.AreEqual(true, assessment.AllowGuestQuestionnaires);
            Assert.AreEqual(3, assessment.MaxParticipants);
            Assert.AreEqual(5, assessment.MaxEvalsPerParticipant);
            Assert.AreEqual(CultureInfo.GetCultureInfo("es-MX"), assessment.PrimaryCulture);
            Assert.IsNotNull(assessment.Template, "The active template was not properly persisted.");
            // The reloaded template is a different object, so its serialized XML is compared with
            // the original instead of comparing instances.
            Assert.AreEqual(originalTemplate.Xml.OuterXml, assessment.Template.Xml.OuterXml);
        }
    }
}
