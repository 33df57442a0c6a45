#region Using directives

using System;
using System.Xml;
using System.Xml.XPath;
using NAssess.Evaluating;
using NAssess.Reporting;

using GenderType = MetaData.Demographics.GenderType;
#endregion

namespace NAssess.Engines.Reporting
{
	/// <summary>
	/// Summary description for ReportingTools.
	/// </summary>
	public class ReportingTools 
	{
		#region ReportingTools Members

		public const string NAssessReportingNamespace							= "http://nassess.privodex.edu/report";
		public const string NAssessReportingExtensionsNamespace		= "http://nassess.privodex.edu/report/extensions";
		public const string NAssessReportingStandardExtensionsNamespace	= "http://nassess.privodex.edu/rendering/report/standardextensions";
		internal const string XHtmlNamespace							= "http://www.w3.org/1999/xhtml";

		/// <summary>
		/// Builds a document listing the participants of the given <paramref name="report" />
		/// together with the responses and scales of their evaluations.
		/// </summary>
		/// <param name="report">The report to include in the document.</param>
		/// <exception cref="ArgumentNullException">if report is null</exception>
		internal static XmlNode GetUserDataXml( Report report )
		{
			if( report == null )
			{
				throw new ArgumentNullException( "report" );
			}
			XmlDocument doc = new XmlDocument();

			XmlElement nParticipants = (XmlElement) doc.AppendChild( doc.CreateElement( "participants" ) );

			foreach ( ReportParticipant participant in report.Participants ) 
			{
				XmlElement nParticipant = (XmlElement) nParticipants.AppendChild( doc.CreateElement( "participant" ) );
				nParticipant.SetAttribute( "FriendlyName", participant.Name );
				// Gender is omitted when unspecified; any value other than Male is written as "F".
				if ( participant.Gender != GenderType.Unspecified )
					nParticipant.SetAttribute( "Gender", ( participant.Gender == GenderType.Male ) ? "M" : "F" );
				foreach ( NAssess.Evaluating.Evaluation e in participant.Evaluations )
				{
					XmlElement nEval = (XmlElement) nParticipant.AppendChild( doc.CreateElement( "evaluation" ) );
					nEval.SetAttribute( "id", e.Id.ToString() );
					nEval.SetAttribute( "questionnaireName", e.Questionnaire.Name );
					// Both fragments are built in doc itself, so they can be appended without
					// import.
					nEval.AppendChild( e.Responses.ToXml( nEval.OwnerDocument ) );
					nEval.AppendChild( e.Scales.ToXml( nEval.OwnerDocument ) );
				}
			}

			return doc;
		}


		/// <summary>
		/// Creates an XML document containing pairs of analysis scale IDs and the green and red
		/// cutoffs that apply to the given gender.
		/// </summary>
		/// <param name="questionnaire">The questionnaire whose codebook holds the analysis scales.</param>
		/// <param name="gender">The gender whose cutoffs are preferred.</param>
		/// <returns>XmlDocument that is a reduced Codebook of analysis scales, containing attributes specifying cutoffs.</returns>
		public static XmlDocument GetScaleCutoffs( NAssess.Evaluating.Questionnaire questionnaire, GenderType gender )
		{
			if( questionnaire == null )
			{
				throw new ArgumentNullException( "questionnaire" );
			}
			XmlDocument returnValue = new XmlDocument();

			// create a basic XmlDoc, contianing a root node & two element nodes
			XmlNode root = returnValue.AppendChild( returnValue.CreateElement( "cutoffs" ) );
			// Result shape: <cutoffs><green SCALEID="..."/><red SCALEID="..."/></cutoffs>, one
			// attribute per scale per color.
			XmlElement cutoffsGreen = (XmlElement) root.AppendChild( returnValue.CreateElement( "green" ) );
			XmlElement cutoffsRed = (XmlElement) root.AppendChild( returnValue.CreateElement( "red" ) );

			//Retrieve each analysisScale from the codebook that has a concept vocab
			XPathNodeIterator analysisScales = questionnaire.Codebook.Select(
				"/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='analysis'][ddi:concept[@vocab]]" );
			while ( analysisScales.MoveNext() )
			{
				XPathNavigator nScale = analysisScales.Current;
				addCutoffAttribute( nScale, cutoffsGreen, gender, 'G', questionnaire );
				addCutoffAttribute( nScale, cutoffsRed, gender, 'R', questionnaire );
			}

			return returnValue;
		}

		private static void addCutoffAttribute( XPathNavigator nScale, XmlElement nCutoffs,
			GenderType gender, char colorSuffix, NAssess.Evaluating.Questionnaire questionnaire )
		{

			// The scale ID becomes an attribute name, so it must be a valid XML name.
			string scaleIdValue = nScale.GetAttribute( "ID", "" );
			string genderVocab = MetaData.Demographics.ConvertGenderTypeToChar( gender ).ToString();
			// A blank gender char becomes empty, so for an unspecified gender the first lookup
			// asks for vocab 'G' or 'R' and matches the generic cutoff.
			if ( genderVocab == " " )
				genderVocab = string.Empty;
			// first try: gender-specific cutoffs, e.g. vocab=MG
			XPathNavigator nGenderConceptColor = Ddi.SelectSingleNode( "ddi:concept[@vocab='" + genderVocab + colorSuffix + "']", nScale );
			// second try: cutoffs for any gender, e.g. vocab=G
			XPathNavigator nConceptColor = Ddi.SelectSingleNode( "ddi:concept[@vocab='" + colorSuffix + "']", nScale );
			// The gender-specific cutoff wins; if neither concept exists, the scale gets no
			// attribute in this color.
			if ( nGenderConceptColor != null )
			{
				nCutoffs.SetAttribute( scaleIdValue, nGenderConceptColor.Value );
				return;
			}
			if ( nConceptColor != null )
				nCutoffs.SetAttribute( scaleIdValue, nConceptColor.Value );
		}
		#endregion
	}
}
