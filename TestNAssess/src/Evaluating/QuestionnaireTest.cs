/*
 * Tests Questionnaire, the DDI codebook wrapper Ddi and the data table built from saved
 * evaluations. Codebook, Consent and Introduction are stored per UI culture, so the culture tests
 * switch Thread.CurrentUICulture, assert what each culture sees, and then put the starting culture
 * back. Database tests save through the inherited mgr and call DbMgr.EndSession, so the next read
 * comes from the store and not from the live objects. They then reload with DbMgr.Get or GetList.
 * The count assertions assume the store holds nothing from earlier tests.
 */
namespace TestNAssess.Evaluating
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Data;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using MyNHibernateContrib;
    using NAssess;
    using NAssess.Evaluating;
    using NAssess.Reporting;
    using NerdBank.Tools;

    [TestClass()]
    public class QuestionnaireTest : TestBase
    {
        /// <summary>
        /// Default fixture: a questionnaire built from the embedded testddi resource.
        /// </summary>
        protected Questionnaire getQuestionnaire()
        {
            return getQuestionnaire("/Evaluating/testddi.xml");
        }

        /// <summary>
        /// Reads the named embedded resource, resolved against DefaultNamespace, parses it, and
        /// wraps it in a new Ddi as the codebook. Consent and Introduction each get a short
        /// two-paragraph HTML text. Each call returns a new, unsaved questionnaire.
        /// </summary>
        protected Questionnaire getQuestionnaire(string ddiFile)
        {
            string ddiXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace(ddiFile, DefaultNamespace);

            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml(ddiXml);

            Questionnaire questionnaire = new Questionnaire();
            // Ddi's constructor can reject a document with ArgumentException, as the
            // invalid-codebook test shows, so a bad resource fails here.
            questionnaire.Codebook = new Ddi(ddiXmlDoc);
            questionnaire.Consent = "<p>p1</p><p>p2</p>";
            questionnaire.Introduction = "<p>p1</p><p>p2</p>";

            return questionnaire;
        }


        [TestMethod()]
        public void GoodCodebookTest()
        {
            // The test keeps its own reference to the Ddi so the getter can be checked against the
            // very instance it assigned.
            string ddiXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace);

            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml(ddiXml);

            Questionnaire questionnaire = new Questionnaire();
            Ddi ddi = new Ddi(ddiXmlDoc);
            questionnaire.Codebook = ddi;

            // Passes when the getter returns the instance that was set under the same UI culture.
            Assert.AreEqual<Ddi>(ddi, questionnaire.Codebook, "NAssess.Evaluating.Questionnaire.Codebook was not set correctly.");
        }

        [TestMethod()]
        [ExpectedException(typeof(ArgumentException))]
        public void InvalidCodebookTest()
        {
            XmlDocument ddiXmlDoc = new XmlDocument();
            // The only variable has an ID and a label but, unlike the variables in the other
            // inline codebooks here, no name attribute.
            ddiXmlDoc.LoadXml("<codeBook xmlns='http://www.icpsr.umich.edu/DDI'><dataDscr><var ID='V1'><labl>No name</labl></var></dataDscr></codeBook>");
            // The new object is discarded: the test passes only if the constructor itself throws
            // ArgumentException.
            new Ddi(ddiXmlDoc);
        }

        /// <summary>A codebook shaped as an SPSS converter writes it: variables only, no groups.</summary>
        [TestMethod()]
        public void PrepareDdiConvertedFromSpssTest()
        {
            // Category block shared by the two scale variables: code 1 labelled No, code 2
            // labelled Yes, and a numeric format. V3 is a character variable instead.
            string yesNo = "<catgry><catValu>1</catValu><labl>No</labl></catgry><catgry><catValu>2</catValu><labl>Yes</labl></catgry><varFormat type='numeric'/>";
            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml("<codeBook xmlns='http://www.icpsr.umich.edu/DDI'><dataDscr>" +
                "<var ID='V1' name='v1' intrvl='contin'><labl>Cheerful</labl>" + yesNo + "</var>" +
                "<var ID='V2' name='v2' intrvl='contin'><labl>Calm</labl>" + yesNo + "</var>" +
                "<var ID='V3' name='Name'><labl>Your name</labl><varFormat type='character'/></var></dataDscr></codeBook>");
            // Rewrites the document in place, with null as the second argument, before it is
            // wrapped, so the Ddi and the evaluation below see the prepared form.
            Ddi.PrepareDdiConvertedFromSpss(ddiXmlDoc, null);

            Questionnaire questionnaire = new Questionnaire();
            questionnaire.Codebook = new Ddi(ddiXmlDoc);
            Evaluation evaluation = questionnaire.StartEvaluation();
            // Only v2 and Name are answered; v1 stays blank.
            evaluation.Responses["v2"] = 2;
            evaluation.Responses["Name"] = "Ann";
            // All three variables, none of them in a group beforehand, end up on a single page.
            Assert.AreEqual(1, evaluation.PagesCount);
            // The 0.5 tolerance accepts any completion from 0.5 to 1.5 for this page, where two of
            // the three variables are answered.
            Assert.AreEqual(1f, evaluation.PageCompletion(1), 0.5f);
        }

        [TestMethod()]
        public void GroupUngroupedVariablesTest()
        {
            XmlDocument ddiXmlDoc = new XmlDocument();
            // V1 is listed by both g1 and g2, while V2 is listed by no group.
            ddiXmlDoc.LoadXml("<codeBook xmlns='http://www.icpsr.umich.edu/DDI'><dataDscr>" +
                "<varGrp ID='g1' type='subject' var='V1'/><varGrp ID='g2' type='subject' var='V1'/>" +
                "<var ID='V1' name='v1'/><var ID='V2' name='v2'/></dataDscr></codeBook>");
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(ddiXmlDoc.NameTable);
            // The DDI elements are in the document's default namespace, so the XPath below needs a
            // prefix bound to Ddi.DdiUri. Unprefixed names would not match those elements.
            nsmgr.AddNamespace("ddi", Ddi.DdiUri);

            // V1 stands in two groups, and V2, the last variable, in none
            Assert.AreEqual(1, Ddi.GroupUngroupedVariables(ddiXmlDoc, nsmgr, 0));
            // Besides the return value, a varGrp naming V2 must now exist under dataDscr. That
            // shows the ungrouped variable was placed in a group in the document itself.
            Assert.IsNotNull(ddiXmlDoc.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@var='V2']", nsmgr));
        }

        /// <summary>
        /// Ensures that the default codebook DDI is used when the specified 
        /// codebook DDI is null.
        /// </summary>
        [TestMethod()]
        public void NullCodebookTest()
        {
            Questionnaire questionnaire = new Questionnaire();
            Ddi ddi = null;

            // should not throw an exception
            questionnaire.Codebook = ddi;
        }

        /// <summary>
        /// Ensures that different cultures can use different codebooks.
        /// </summary>
        [TestMethod()]
        public void CodebookMulticulturalTest()
        {
            // Three codebooks: the main test codebook, one assigned later under es-MX, and a
            // modified version assigned later under the starting culture.
            string ddiXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace);
            string ddiSubcultureXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi-subculture.xml", DefaultNamespace);
            string ddiModifiedXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi-modified.xml", DefaultNamespace);

            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml(ddiXml);
            Ddi ddi = new Ddi(ddiXmlDoc);

            XmlDocument ddiSubcultureXmlDoc = new XmlDocument();
            ddiSubcultureXmlDoc.LoadXml(ddiSubcultureXml);
            Ddi ddiSubculture = new Ddi(ddiSubcultureXmlDoc);

            XmlDocument ddiModifiedXmlDoc = new XmlDocument();
            ddiModifiedXmlDoc.LoadXml(ddiModifiedXml);
            Ddi ddiModified = new Ddi(ddiModifiedXmlDoc);

            Questionnaire questionnaire = new Questionnaire();

            // Starting UI culture, restored in the finally block.
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;

            try
            {
                //--- without a specific culture ddi specified ---
                questionnaire.Codebook = ddi;
                Assert.AreEqual<Ddi>(ddi, questionnaire.Codebook);

                // The setter files the codebook under the current UI culture, so this entry
                // belongs to es-MX only.
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("es-MX");
                questionnaire.Codebook = ddiSubculture;
                Assert.AreEqual<Ddi>(ddiSubculture, questionnaire.Codebook);

                // Back under the starting culture, the first codebook is still returned: the es-MX
                // assignment did not replace it.
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                Assert.AreEqual<Ddi>(ddi, questionnaire.Codebook);

                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("es-MX");
                // The getter follows whatever culture is current when it is read, not the culture
                // in force when the value was set.
                Assert.AreEqual<Ddi>(ddiSubculture, questionnaire.Codebook);
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;

                //--- with a specific culture's codebook specified ---
                questionnaire.Codebook = ddiModified;
                // Assigning under the starting culture replaces only that culture's entry; es-MX
                // still gets its own codebook, as the next assert shows.
                Assert.AreEqual<Ddi>(ddiModified, questionnaire.Codebook);
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("es-MX");
                Assert.AreEqual<Ddi>(ddiSubculture, questionnaire.Codebook);
            }
            finally // don't leave the test running in a strange mode
            {
                // Restoring here runs even when an assert throws, so later tests on this thread do
                // not run under es-MX.
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
        }

        [TestMethod()]
        public void ConsentMulticulturalTest()
        {
            // Consent reads and writes the Consents entry for the current UI culture.
            Questionnaire q = new Questionnaire();

            System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // Neutral Portuguese culture, used as a second culture that has no entry of its own at
            // first.
            System.Globalization.CultureInfo ptCulture = System.Globalization.CultureInfo.GetCultureInfo("pt");

            //--- test with a single culture ---
            q.Consent = "standard consent";

            // Setting Consent under the starting culture stores the text under that culture's key.
            Assert.AreEqual<string>(q.Consent, q.Consents[currentCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            // Indexing Consents by an explicit culture ignores the current UI culture.
            Assert.AreEqual<string>("standard consent", q.Consents[currentCulture]);
            // With no pt entry, Consent read under pt falls back to the starting culture's text.
            Assert.AreEqual<string>(q.Consents[currentCulture], q.Consent);

            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;

            //--- test with multiple cultures ---
            q.Consents[ptCulture] = "pt consent";

            // Adding a pt entry leaves what the starting culture sees unchanged.
            Assert.AreEqual<string>("standard consent", q.Consent);
            Assert.AreEqual<string>(q.Consent, q.Consents[currentCulture]);
            Assert.AreEqual<string>("pt consent", q.Consents[ptCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            // Under pt, the pt entry now wins over the fallback.
            Assert.AreEqual<string>("pt consent", q.Consent);
            Assert.AreEqual<string>("standard consent", q.Consents[currentCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;

            // this should revert to the default consent
            q.Consents[ptCulture] = null;
            // Storing null in the pt entry brings the fallback back.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            Assert.AreEqual<string>("standard consent", q.Consent);
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;
        }

        [TestMethod()]
        public void IntroductionMulticulturalTest()
        {
            // Runs the same checks as the consent test, here on Introduction and Introductions.
            // Text is stored per culture and looked up by the current UI culture. A missing or
            // null entry falls back to the starting culture's text.
            Questionnaire q = new Questionnaire();

            System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Globalization.CultureInfo ptCulture = System.Globalization.CultureInfo.GetCultureInfo("pt");

            //--- test with a single culture ---
            q.Introduction = "standard Introduction";

            Assert.AreEqual<string>(q.Introduction, q.Introductions[currentCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            Assert.AreEqual<string>("standard Introduction", q.Introductions[currentCulture]);
            Assert.AreEqual<string>(q.Introductions[currentCulture], q.Introduction);

            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;

            //--- test with multiple cultures ---
            q.Introductions[ptCulture] = "pt Introduction";

            Assert.AreEqual<string>("standard Introduction", q.Introduction);
            Assert.AreEqual<string>(q.Introduction, q.Introductions[currentCulture]);
            Assert.AreEqual<string>("pt Introduction", q.Introductions[ptCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            Assert.AreEqual<string>("pt Introduction", q.Introduction);
            Assert.AreEqual<string>("standard Introduction", q.Introductions[currentCulture]);

            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;

            // this should revert to the default introduction
            q.Introductions[ptCulture] = null;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ptCulture;
            Assert.AreEqual<string>("standard Introduction", q.Introduction);
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCulture;
        }

        [TestMethod()]
        public void AddingAssessmentMakesTwoWayRelationshipTest()
        {
            // Adding to Assessments also sets the assessment's Questionnaire back-reference.
            // GetOnlyItem returns the collection's single element.
            Questionnaire questionnaire = new Questionnaire();
            Assessment assessment = new Assessment();

            questionnaire.Assessments.Add(assessment);

            Assert.AreEqual(1, questionnaire.Assessments.Count);
            Assert.AreSame(assessment, GetOnlyItem(questionnaire.Assessments));
            Assert.AreSame(questionnaire, assessment.Questionnaire);
        }

        [TestMethod()]
        public void MoveAssessmentByAddingToOtherQuestionnaireTest()
        {
            Questionnaire questionnaire1 = new Questionnaire();
            Assessment assessment = new Assessment();

            questionnaire1.Assessments.Add(assessment);

            Questionnaire questionnaire2 = new Questionnaire();
            // Adding an assessment that already belongs to another questionnaire moves it: the old
            // collection drops it and the back-reference is repointed.
            questionnaire2.Assessments.Add(assessment);

            Assert.AreEqual(0, questionnaire1.Assessments.Count);
            Assert.AreEqual(1, questionnaire2.Assessments.Count);
            Assert.AreSame(assessment, GetOnlyItem(questionnaire2.Assessments));
            Assert.AreSame(questionnaire2, assessment.Questionnaire);

        }

        [TestMethod()]
        public void PrimaryKeyDefinedInDownloadedData()
        {
            // One evaluation is given an end date and saved, so GetDataTable has at least one row
            // to inspect.
            Questionnaire questionnaire = getQuestionnaire();

            Evaluation e = questionnaire.StartEvaluation();
            e.EndDate = DateTime.Now;
            mgr.Save(e);

            // The result is walked as DataRow values, so the table itself is reached through the
            // first row's Table. With no rows there is nothing to measure, and the test ends
            // Inconclusive instead of failing.
            IEnumerator<DataRow> iterator = questionnaire.GetDataTable(mgr).GetEnumerator();
            if (!iterator.MoveNext())
                Assert.Inconclusive("Cannot measure because questionnaire is empty.");
            Assert.IsTrue(iterator.Current.Table.PrimaryKey.Length > 0, "Primary key missing from downloaded DataTable.");

        }

        [TestMethod()]
        public void GetFlatDataTableColumnsCount()
        {
            Questionnaire questionnaire = getQuestionnaire();

            Evaluation e = questionnaire.StartEvaluation();
            e.EndDate = DateTime.Now;
            mgr.Save(e);

            IEnumerator<DataRow> iterator = questionnaire.GetDataTable(mgr).GetEnumerator();
            if (!iterator.MoveNext())
                Assert.Inconclusive("Cannot measure because questionnaire is empty.");
            // The expected count depends on the variables in the testddi resource together with
            // fixed columns such as evaluationId, so changing that resource changes this number.
            Assert.AreEqual(12, iterator.Current.Table.Columns.Count);
        }

        [TestMethod()]
        public void GetFlatDataTableRightData()
        {
            Questionnaire questionnaire = getQuestionnaire();
            Evaluation[] evals = new Evaluation[5];

            // Five evaluations, none given an end date, get v1 values 1 to 5 in save order.
            for (int i = 0; i < 5; i++)
            {
                evals[i] = questionnaire.StartEvaluation();
                evals[i].Responses["v1"] = i + 1;
                mgr.Save(evals[i]);
            }

            IEnumerator<DataRow> iterator = questionnaire.GetDataTable(mgr).GetEnumerator();

            int rowCount = 0;
            while (iterator.MoveNext())
            {
                rowCount++;
                Assert.IsTrue(Convert.ToInt32(iterator.Current["evaluationId"]) > 0);
                // Holds only if the store issues evaluation ids 1 to 5 in save order. For example,
                // the third saved evaluation has v1 = 3 and must get evaluationId 3.
                Assert.AreEqual(iterator.Current["evaluationId"], iterator.Current["v1"]);
            }
            // All five rows appear even though no evaluation was given an end date.
            Assert.AreEqual(5, rowCount);
        }

        [TestMethod()]
        public void GetFlatDataTableWOdeletedRecords()
        {
            Questionnaire q = getQuestionnaire();

            Evaluation eval = q.StartEvaluation();
            // An evaluation marked out of the data set must not appear as a row, so no rows are
            // expected.
            eval.IncludeInDataSet = false;
            mgr.Save(eval);

            IEnumerator<DataRow> iterator = q.GetDataTable(mgr).GetEnumerator();
            int rows = 0;
            while (iterator.MoveNext())
            {
                rows++;
            }
            Assert.AreEqual(0, rows);
        }

        [TestMethod()]
        public void QuestionnairePersistanceTest()
        {
            string ddiXml = EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace);

            XmlDocument ddiXmlDoc = new XmlDocument();
            ddiXmlDoc.LoadXml(ddiXml);
            
            Questionnaire questionnaire = new Questionnaire();
            questionnaire.Name = "test questionnaire";
            // The default consent and introduction are each 10 * 1024 = 10240 characters long,
            // with a short pt entry beside each.
            questionnaire.Consent = new string('c', 10*1024);
            questionnaire.Consents[System.Globalization.CultureInfo.GetCultureInfo("pt")] = "pt consent";
            questionnaire.Introduction = new string('i', 10 * 1024);
            questionnaire.Introductions[System.Globalization.CultureInfo.GetCultureInfo("pt")] = "pt introduction";
            questionnaire.Codebook = new Ddi(ddiXmlDoc);
            // The expected XML is taken from the codebook after assignment, not from the resource
            // text, so the later comparison catches only changes made by storage.
            ddiXml = questionnaire.Codebook.Xml.OuterXml;

            Assessment assessment = new Assessment();
            assessment.Name = "test assessment";
            questionnaire.Assessments.Add(assessment);


            // Only the questionnaire is saved; the assessment is expected to come back with it.
            mgr.Save(questionnaire);

            questionnaire = null;
            assessment = null;

            // Ends the session so the list below is read from the store, not from the objects
            // still held.
            DbMgr.EndSession();

            IList<Questionnaire> questionnaires = DbMgr.GetList<Questionnaire>();

            Assert.AreEqual(1, questionnaires.Count);

            questionnaire = questionnaires[0];

            Assert.AreEqual("test questionnaire", questionnaire.Name);

            //--- verify large strings are stored properly ---
            Assert.AreEqual(new string('c', 10 * 1024), questionnaire.Consent);
            Assert.AreEqual("pt consent", questionnaire.Consents[System.Globalization.CultureInfo.GetCultureInfo("pt")]);

            Assert.AreEqual(new string('i', 10 * 1024), questionnaire.Introduction);
            Assert.AreEqual("pt introduction", questionnaire.Introductions[System.Globalization.CultureInfo.GetCultureInfo("pt")]);
            
            //--- Ddi read and written properly ---
            Assert.IsNotNull(questionnaire.Codebook);
            // Writes the reloaded codebook to the deployment directory for inspection; no
            // assertion reads the file.
            questionnaire.Codebook.Xml.Save(Path.Combine(TestContext.TestDeploymentDir, "testddi2.xml"));
            
            Assert.AreEqual(ddiXml, questionnaire.Codebook.Xml.OuterXml);

            Assert.AreEqual(1, questionnaire.Assessments.Count);
            assessment = GetOnlyItem(questionnaire.Assessments);
            Assert.AreEqual("test assessment", assessment.Name);
            // The reloaded assessment must point to the very questionnaire instance it was loaded
            // with.
            Assert.AreSame(questionnaire, assessment.Questionnaire, "Unpersisted assessment fails to point to parent questionnaire.");

            //--- a codebook replaced by one of the same text is saved ---
            questionnaire.Codebook = new Ddi(questionnaire.Codebook.Xml);
            DbMgr.EndSession();
            Assert.AreEqual(ddiXml, GetOnlyItem(DbMgr.GetList<Questionnaire>()).Codebook.Xml.OuterXml);

        }

    }
}
