/*
 * Unit tests for questionnaire evaluations. They check response validation against a codebook,
 * page completion, scale scoring and the Changed event, together with HTML output, persistence,
 * follow-up registration and culture-specific codebooks. Initialize runs before every test and
 * builds a fresh questionnaire and evaluation from the embedded testddi.xml resource, so a test
 * that changes e does not affect the next one. Persistence and follow-up tests also use the mgr
 * and DbMgr helpers from TestBase, and they end the session or commit before asserting on data
 * read back.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NAssess;
using NAssess.Evaluating;
using NAssess.FollowUp;
using NAssess.Engines.Evaluation;
using MyNHibernateContrib;
using System.Globalization;

namespace TestNAssess.Evaluating
{
	/// <summary>
	///This is a test class for NAssess.Evaluating.Evaluation and is intended
	///to contain all NAssess.Evaluating.Evaluation Unit Tests
	///</summary>
	[TestClass()]
	public class EvaluationTest: TestBase
	{
		/// <summary>
		/// Questionnaire built from testddi.xml; StickyCultureTest adds a second codebook to it.
		/// </summary>
		Questionnaire q;
		/// <summary>
		/// Evaluation started from q, shared by tests that need no special setup; Initialize
		/// replaces it before each test.
		/// </summary>
		Evaluation e;

		[TestInitialize]
		public void Initialize()
		{
			// The resource is embedded in the test assembly, so the tests need no file on disk.
			string xml = NerdBank.Tools.EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi.xml", DefaultNamespace);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( xml );
			q = new Questionnaire();
			q.Codebook = new Ddi( doc );
			e = q.StartEvaluation();
		}

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		public void SetResponsesWithoutCodebookTest()
		{
			// An evaluation made without a questionnaire has no codebook, so this test expects the
			// name and value to be stored without any range check.
			Evaluation target = new Evaluation();
			Assert.IsNull( target.Questionnaire );
			target.Responses["v1"] = 3;
			Assert.AreEqual<int>( 3, Convert.ToInt32( target.Responses["v1"] ) );
			// ToXml writes each response as an attribute named after its variable, so the stored 3
			// comes back as the string "3".
			Assert.AreEqual( "3", target.Responses.ToXml( null ).Attributes["v1"].Value );
		} 

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		public void GoodResponsesTest()
		{
			Evaluation target = q.StartEvaluation();
			target.Responses["v1"] = 1;
			target.Responses["v2"] = 5;
			// The codebook accepts -1 for v3, while the OutOfRange tests below show 0, 6 and -2
			// are rejected for v1.
			target.Responses["v3"] = -1;
			Assert.AreEqual( 1, target.Responses["v1"] );
			Assert.AreEqual( 5, target.Responses["v2"] );
			Assert.AreEqual( -1, target.Responses["v3"] );
		} 

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		[ExpectedException( typeof( ArgumentOutOfRangeException ) )]
		public void InvalidVariablesResponsesTest()
		{
			Evaluation target = q.StartEvaluation();
			// A name the codebook does not define is rejected when the value is set, not later.
			target.Responses["somebadvariable"] = 3;
		} 

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		[ExpectedException( typeof( ArgumentOutOfRangeException ) )]
		public void OutOfRangeResponsesTest1()
		{
			Evaluation target = q.StartEvaluation();
			target.Responses["v1"] = 6;
		} 

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		[ExpectedException( typeof( ArgumentOutOfRangeException ) )]
		public void OutOfRangeResponsesTest2()
		{
			Evaluation target = q.StartEvaluation();
			target.Responses["v1"] = 0;
		} 

		/// <summary>
		///A test for Responses
		///</summary>
		[TestMethod()]
		[ExpectedException( typeof( ArgumentOutOfRangeException ) )]
		public void OutOfRangeResponsesTest3()
		{
			Evaluation target = q.StartEvaluation();
			target.Responses["v1"] = -2;
		} 

		/// <summary>
		///A test for PageCompletion
		///</summary>
		[TestMethod()]
		public void PageCompletionTest1()
		{
			// A fresh evaluation with no answers counts as 0 complete on page 1.
			Assert.AreEqual<float>( 0, e.PageCompletion( 1 ) );
		}

		/// <summary>
		///A test for PageCompletion
		///</summary>
		[TestMethod()]
		public void PageCompletionTest2()
		{
			e.Responses["v1"] = 5;
			e.Responses["v2"] = 3;
			// The expected fraction 1f/3 depends on how testddi.xml lays out page 1; changing that
			// resource changes this expectation.
			Assert.AreEqual<float>( 1f / 3, e.PageCompletion( 1 ) );
		}

		/// <summary>
		///A test for PageCompletion
		///</summary>
		[TestMethod()]
		public void PageCompletionTest3()
		{
			e.Responses["v1"] = 3;
			e.Responses["v2"] = 4;
			e.Responses["v3"] = 1;
			e.Responses["v4"] = 1;
			e.Responses["Name"] = "jordan";
			e.Responses["v20"] = 2;
			// These six answers, including a text answer and v20, are expected to cover all of
			// page 1, so the result is exactly 1.
			Assert.AreEqual<float>( 1, e.PageCompletion( 1 ) );
		}
	
		[TestMethod()]
		public void AmountCompletedCountsLastPageTest()
		{
			// Only a last-page answer is given, so a positive amount shows that the last page is
			// included in the total.
			e.Responses["comments"] = "only the last page is answered";
			Assert.IsTrue( e.AmountCompleted > 0 );
		}

		[TestMethod()]
		public void GetPageHeadings()
		{
			string[] expected = { "Section A", "Section B", "Section C" };
			StandardHtml t = e.HtmlEngine as StandardHtml;
			// The number of headings must equal PagesCount; Trim is applied because the comparison
			// ignores whitespace around each heading.
			string[] actual = t.GetPageHeadings();
			Assert.IsNotNull( actual, "GetPageHeadings() returned null." );
			Assert.AreEqual( e.PagesCount, actual.Length, "Arrays of unexpected length." );
			for ( int i = 0; i < actual.Length; i++ )
				Assert.AreEqual( expected[i], actual[i].Trim() );
		}

		[TestMethod()]
		[ExpectedException( typeof( ArgumentOutOfRangeException ) )]
		public void ScaleNotAvailableThroughFields()
		{
			// Scale names such as happy1 are read through Scales; reading one through Responses
			// throws like any unknown variable.
			object value = e.Responses["happy1"];
		}

		[TestMethod()]
		public void ScaleValueNormal()
		{
			e.Responses["v1"] = 1;
			e.Responses["v2"] = 1;
			e.Responses["v3"] = 5;
			e.Responses["v4"] = 5;
			// The mean of 1, 1, 5 and 5 is 12 / 4 = 3, which is the expected score.
			Assert.AreEqual<float>( 3, Convert.ToSingle( e.Scales["happy1"] ) );
		}

		[TestMethod()]
		public void ScalesToXmlInvariantCultureTest()
		{
			CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// de-DE writes 1.5 as "1,5", so the expected "1.5" proves ToXml formats scale values
			// independently of the thread culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo( "de-DE" );
			try {
				e.Responses["v1"] = 1;
				e.Responses["v2"] = 2;
				// The mean of v1 = 1 and v2 = 2 with v3 and v4 unanswered gives 1.5.
				Assert.AreEqual( "1.5", e.Scales.ToXml( null ).Attributes["happy1"].Value );
			} finally {
				// The culture is restored in finally so a failed assertion does not leave later
				// tests on this thread running under de-DE.
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[TestMethod()]
		public void ScaleValueSomeMissing()
		{
			e.Responses["v1"] = 1;
			e.Responses["v2"] = 5;
			e.Responses["v3"] = null;
			e.Responses["v4"] = null;
			// The null answers are skipped: (1 + 5) / 2 = 3.
			Assert.AreEqual<float>( 3, Convert.ToSingle( e.Scales["happy1"] ) );
		}

		[TestMethod()]
		public void ScaleValueAllMissing()
		{
			e.Responses["v1"] = null;
			e.Responses["v2"] = null;
			e.Responses["v3"] = null;
			e.Responses["v4"] = null;
			// With nothing answered the score is NaN rather than zero.
			Assert.AreEqual<float>( float.NaN, Convert.ToSingle( e.Scales["happy1"] ) );
		}

		[TestMethod()]
		public void ScaleValueReversed()
		{
			e.Responses["v1"] = 1;
			e.Responses["v2"] = 5;
			e.Responses["v3"] = 5;
			e.Responses["v4"] = 5;
			// A plain mean of 1, 5, 5 and 5 would be 4; the expected 3 shows that the reversed
			// items in happy2 change the result.
			Assert.AreEqual<float>( 3, Convert.ToSingle( e.Scales["happy2"] ) );
		}

		[TestMethod()]
		public void ScaleValueCompositeAndReversed()
		{
			e.Responses["v1"] = 1;
			e.Responses["v2"] = 2;
			e.Responses["v3"] = 4;
			e.Responses["v4"] = 3;
			// A plain mean of these answers would be 2.5; the expected 3 follows from the
			// composite and reversed definition of happy3 in testddi.xml.
			Assert.AreEqual<float>( 3, Convert.ToSingle( e.Scales["happy3"] ) );
		}

		[TestMethod()]
		public void ScaleValueNotApplicable()
		{
			e.Responses["v1"] = 5;
			e.Responses["v2"] = null;
			e.Responses["v3"] = -1;
			e.Responses["v4"] = null;
			// The -1 answer drops out like the nulls, leaving only v1 = 5, so the score is 5.
			Assert.AreEqual<float>( 5, Convert.ToSingle( e.Scales["happy1"] ) );
		}

		[TestMethod()]
		public void ScaleValueNotApplicableReversed()
		{
			e.Responses["v1"] = 5;
			e.Responses["v2"] = -1;
			e.Responses["v3"] = -1;
			e.Responses["v4"] = null;
			// Both -1 answers are left out, so only v1 = 5 counts and the score stays 5.
			Assert.AreEqual<float>( 5, Convert.ToSingle( e.Scales["happy1"] ) );
		}

		/// <summary>
		///A test for the EvaluationResponse.Changed event
		///</summary>
		[TestMethod]
		public void ResponsesChangedTest()
		{
			Evaluation target = q.StartEvaluation();
			int eventFired = 0;
			// The handler counts calls so the test can check that each single assignment raises
			// the event exactly once.
			target.Responses.Changed += delegate( Evaluation e, string[] names )
			{
				eventFired++;
			} ;

			target.Responses["v1"] = 2;
			Assert.AreEqual( 1, eventFired );
			target.Responses["v2"] = 3;
			Assert.AreEqual( 2, eventFired );
		}

		/// <summary>
		///A test for the EvaluationResponse.Changed event
		///</summary>
		[TestMethod]
		public void ResponsesChangedBulkTest()
		{
			Evaluation target = q.StartEvaluation();
			int eventFired = 0;
			target.Responses.Changed += delegate( Evaluation e, string[] names )
			{
				eventFired++;
			} ;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml( "<responses v1='2' v2='3'/>" );
			// FromXml sets two values but is expected to raise Changed only once for the whole
			// batch.
			target.Responses.FromXml( doc.DocumentElement );
			Assert.AreEqual( 1, eventFired );
		}

		/// <summary>
		///A test for Evaluation.ToHtml()
		///</summary>
		[TestMethod]
		public void ToHtmlNotNullTest()
		{
			Evaluation target = q.StartEvaluation();
			int pageNumber = 1;
			string actual;
			actual = target.ToHtml( pageNumber );
			Assert.IsNotNull( actual, "NAssess.Evaluating.Evaluation.ToHtml returned a null value." );
		}

		/// <summary>
		///A test for Evaluation.ToHtml() and EvaluationResponses.Changed.
		///The HTML output is expected to be different after the response set changes.
		///</summary>
		[TestMethod]
		public void ToHtmlChangedWithResponseTest()
		{
			Evaluation target = q.StartEvaluation();
			int pageNumber = 1;
			string actual;
			string shouldBeDifferent;
			actual = target.ToHtml( pageNumber );
			target.Responses["v1"] = 2;
			// The second rendering must reflect the new v1 answer, so ToHtml cannot return output
			// that ignores the changed response.
			shouldBeDifferent = target.ToHtml( pageNumber );
			Assert.AreNotEqual( actual, shouldBeDifferent, "After changing a response value, the HTML did not change." );
		}

		/// <summary>
		///A test for Evaluation persistence
		///</summary>
		[TestMethod]
		public void EvaluationPersistenceTest()
		{
			DateTime start = DateTime.Now.Subtract( TimeSpan.FromDays( 1 ) );
			DateTime? end = null;

			// This local e hides the field e; the test uses an evaluation with no questionnaire,
			// so the "name" key is accepted.
			Evaluation e = new Evaluation();
			e.IncludeInDataSet = false;
			e.Responses["v1"] = 3;
			e.Responses["v2"] = 5;
			e.Responses["name"] = "Jordan";
			e.StartDate = start;
			e.EndDate = end;
			e.ConsentGiven = true;
			e.Culture = CultureInfo.GetCultureInfo( "es-MX" );
			mgr.Save( e );
			// The session ends before reading, so the list below is loaded in a new session
			// instead of reusing this object.
			DbMgr.EndSession();
			e = null;
			IList<Evaluation> actuals = DbMgr.GetList<Evaluation>();
			// Exactly one stored evaluation is expected, namely the one saved above.
			Assert.AreEqual( 1, actuals.Count );
			e = actuals[0];
			Assert.AreEqual( false, e.IncludeInDataSet );
			Assert.AreEqual( 3, Convert.ToInt32( e.Responses["v1"] ) );
			Assert.AreEqual( 5, Convert.ToInt32( e.Responses["v2"] ) );
			Assert.AreEqual( "Jordan", e.Responses["name"] );
			// The dates are compared as strings, which ignores precision below the seconds that
			// ToString does not show.
			Assert.AreEqual( start.ToString(), e.StartDate.ToString() );
			Assert.AreEqual( end, e.EndDate );
			Assert.AreEqual( true, e.ConsentGiven );
			Assert.AreEqual( CultureInfo.GetCultureInfo( "es-MX" ), e.Culture );
		}

		/// <summary>
		///A test for storing a value that is more than 255 characters in length.
		///</summary>
		[TestMethod]
		public void VeryLongValueLengthTest()
		{
			// 10000 spaces, far beyond 255 characters, to check that the stored value is not cut
			// short.
			string longAnswer = new string( Convert.ToChar( " " ), 10000 );
			Evaluation actual = new Evaluation();
			actual.Responses["v1"] = longAnswer;
			Assert.AreEqual( longAnswer, actual.Responses["v1"], "Long value never stuck to in-memory evaluation." );
			mgr.Save( actual );
			// Ending the session makes the Get below load the evaluation again in a new session,
			// so a truncated column would show up as a mismatch.
			DbMgr.EndSession();
			Evaluation expected = DbMgr.Get<Evaluation>( actual.Id );
			Assert.AreEqual( actual.Responses["v1"], expected.Responses["v1"], "Long value lost after persistence." );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsTest()
		{
			Study configuration = FollowUp.FollowUpTestHelper.CreateConfiguration();
			mgr.Save( configuration );
			Evaluation evaluation = new Evaluation();
			// The qualification rule in FollowUpStudy compares this response with "y".
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );

			evaluation.RegisterForFollowUps( mgr );

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsExclusiveTest()
		{
			Study config1 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			mgr.Save( config1 );
			Study config2 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config2.IsExclusive = true;
			mgr.Save( config2 );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );

			evaluation.RegisterForFollowUps( mgr );

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
			// When one study is exclusive, it is expected to be the only follow-up, displacing the
			// non-exclusive one.
			Assert.AreSame( config2, GetOnlyItem( evaluation.FollowUps ).Study );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsExclusiveAgainTest()
		{
			Study config1 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			mgr.Save( config1 );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );
			evaluation.RegisterForFollowUps( mgr );
			Study config2 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config2.IsExclusive = true;
			mgr.Save( config2 );
			// A second registration after an exclusive study appears replaces the earlier
			// follow-up instead of adding to it.
			evaluation.RegisterForFollowUps( mgr );
			DbMgr.Commit();

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
			// Ids are compared because after Commit the tracker's study may not be the same object
			// as config2.
			Assert.AreEqual( config2.Id, GetOnlyItem( evaluation.FollowUps ).Study.Id );
		}

		/// <summary>The evaluation is saved after its first follow-ups: NHibernate then replaces its set.</summary>
		[TestMethod]
		public void RegisterForFollowUpsExclusiveAfterSaveTest()
		{
			mgr.Save( FollowUp.FollowUpTestHelper.CreateConfiguration() );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			evaluation.RegisterForFollowUps( mgr );
			mgr.Save( evaluation );
			Study config2 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config2.IsExclusive = true;
			mgr.Save( config2 );
			evaluation.RegisterForFollowUps( mgr );
			// Ending the session writes pending changes, so the tracker list read below shows
			// whether the replaced tracker was also removed from the database.
			DbMgr.EndSession();

			EvaluationTracker saved = GetOnlyItem( DbMgr.GetList<EvaluationTracker>() );
			Assert.AreEqual( config2.Id, saved.Study.Id, "The cleared tracker was left in the database." );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsMutualExclusiveTest1()
		{
			Study config1 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config1.IsExclusive = true;
			config1.Priority = 7;
			mgr.Save( config1 );
			Study config2 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config2.IsExclusive = true;
			config2.Priority = 6;
			mgr.Save( config2 );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );

			evaluation.RegisterForFollowUps( mgr );

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
			// Of two exclusive studies, priority 7 beats 6; Test2 reverses the numbers so that the
			// later-saved study wins, which shows that priority, not save order, decides.
			Assert.AreSame( config1, GetOnlyItem( evaluation.FollowUps ).Study );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsMutualExclusiveTest2()
		{
			Study config1 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config1.IsExclusive = true;
			config1.Priority = 5;
			mgr.Save( config1 );
			Study config2 = FollowUp.FollowUpTestHelper.CreateConfiguration();
			config2.IsExclusive = true;
			config2.Priority = 6;
			mgr.Save( config2 );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );

			evaluation.RegisterForFollowUps( mgr );

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
			// Priority 6 beats 5, so config2 is chosen.
			Assert.AreSame( config2, GetOnlyItem( evaluation.FollowUps ).Study );
		}

		/// <summary>
		///A test for Evaluation.RegisterForFollowUps()
		///</summary>
		[TestMethod]
		public void RegisterForFollowUpsTwiceTest()
		{
			Study configuration = FollowUp.FollowUpTestHelper.CreateConfiguration();
			mgr.Save( configuration );
			Evaluation evaluation = new Evaluation();
			evaluation.Responses["qualifies"] = "y";
			evaluation.IsCompleted = true;
			mgr.Save( evaluation );
			evaluation.RegisterForFollowUps( mgr );
			// Registering twice for the same study does not add a second follow-up.
			evaluation.RegisterForFollowUps( mgr );

			Assert.AreEqual( 1, evaluation.FollowUps.Count );
		}

		/// <summary>
		///A test for the sticky culture feature
		///</summary>
		[TestMethod]
		public void StickyCultureTest()
		{
			string xml = NerdBank.Tools.EmbeddedResources.LoadFileFromAssemblyWithNamespace("/Evaluating/testddi-subculture.xml", DefaultNamespace);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( xml ); 
			CultureInfo specificCulture = CultureInfo.GetCultureInfo("es-MX");
			// A culture-specific codebook is added alongside the default one that Initialize set.
			q.Codebooks[specificCulture] = new Ddi( doc );

			Evaluation e = q.StartEvaluation();
			// Before a culture is set, the evaluation uses the questionnaire's default codebook;
			// AreSame checks that it is the same object.
			Assert.AreSame( q.Codebook, e.Codebook );
			e.Culture = specificCulture;
			// Setting Culture switches the evaluation to the codebook registered for that culture.
			Assert.AreSame( q.Codebooks[specificCulture], e.Codebook );
		}
	}
}
