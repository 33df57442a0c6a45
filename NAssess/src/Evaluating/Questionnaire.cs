/*
 * Holds a questionnaire's culture-keyed texts and codebooks, hands FO and PDF output to pluggable
 * engines, and turns its evaluations into data rows. Each localized collection sits in a raw
 * non-generic IDictionary field, created on demand as a ListDictionary, with a typed wrapper built
 * over it on first access. Replacing a raw field clears its wrapper, so the next access wraps the
 * new map. The singular accessors Codebook, Consent, Introduction and ClosingStatement read the
 * best match for PrimaryCulture but write under the current thread's UI culture. Equality and
 * hashing follow Id once it is nonzero and object identity before that.
 */
using System.Xml.XPath;
using MyNHibernateContrib.TwoWayCollections;
using NAssess.Reporting;
using NerdBank.Tools;
using MyNHibernateContrib.GenericCollections;
using System.Collections.Specialized;
using System.Collections;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Reflection;

namespace NAssess.Evaluating
{
	/// <summary>
	/// Acts as the parent side of a two-way link to Assessment; ContainingCollection hands that
	/// link the Assessments list.
	/// </summary>
	public class Questionnaire : IReferenceableParent<Assessment, Questionnaire>
	{
		/// <summary>
		/// Zero marks an unsaved instance; Equals and GetHashCode change behaviour on it.
		/// </summary>
		private int id = 0;
		private string name;
		private DateTime createdOn = DateTime.Now;
		/// <summary>
		/// Stays null until the FOEngine getter first creates a StandardFO.
		/// </summary>
		private FORenderingEngine foEngine;
		private PdfRenderingEngine pdfEngine;
		/// <summary>
		/// Captures the constructing thread's UI culture once; later changes to that thread's
		/// culture do not alter it.
		/// </summary>
		private CultureInfo primaryCulture = CultureInfo.CurrentUICulture;

		/// <summary>
		/// Raw storage that the consents wrapper views; the same pairing is used for introductions,
		/// closing statements and codebooks below.
		/// </summary>
		private IDictionary consentsMap;
		private IDictionary<CultureInfo, string> consents;
		private IDictionary introductionsMap;
		private IDictionary<CultureInfo, string> introductions;
		private IDictionary closingStatementsMap;
		private IDictionary<CultureInfo, string> closingStatements;
		private string css;
		private int groupOptionsFrequency = 4;
		private bool groupOptionsOnLeft = true;
		private IDictionary codebooksSet;
		private IDictionary<CultureInfo, Ddi> codebooks;
		private IList assessmentsList;
		private TwoWayList<Assessment, Questionnaire> assessments;

		public Questionnaire()
		{
		}

		public virtual int Id
		{
			get { return id; }
			private set { id = value; }
		}

		public virtual string Name
		{
			get { return name; }
			set { name = value; }
		}

		public virtual DateTime CreatedOn
		{
			get { return createdOn; }

			// Only used by NHibernate.
			private set { createdOn = value; }
		}

		public virtual FORenderingEngine FOEngine
		{
			get
			{
				// The default engine is linked back to this questionnaire so it can read what it
				// renders.
				if (foEngine == null)
				{
					this.foEngine = new Engines.Questionnaire.StandardFO();
					this.foEngine.Questionnaire = this;
				}

				return foEngine;
			}
			set
			{
				// Null is refused, so once an engine exists it can be swapped but never cleared.
				if (value == null)
				{
					throw new ArgumentNullException("FOEngine", Resources.FOEngineRequired);
				}

				// Unlinks the old engine before the new one takes over, so it no longer refers to
				// this questionnaire.
				if (this.foEngine != null)
				{
					this.foEngine.Questionnaire = null;
				}

				foEngine = value;
				foEngine.Questionnaire = this;
			}
		}

		public virtual PdfRenderingEngine PdfEngine
		{
			get { return pdfEngine; }
			// Null is allowed here, and the ToPdf overloads then throw; the engine being replaced
			// keeps its Questionnaire reference.
			set
			{
				pdfEngine = value;
				if (pdfEngine != null)
					pdfEngine.Questionnaire = this;
			}
		}

		public virtual CultureInfo PrimaryCulture
		{
			get { return primaryCulture; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("PrimaryCulture");
				}

				primaryCulture = value;
			}
		}

		public virtual Ddi Codebook
		{
			// The getter chooses by PrimaryCulture's relevant cultures while the setter keys on
			// the thread's UI culture, so the two need not reach the same entry.
			get
			{
				return GetMostRelevantLocalResource(Codebooks);
			}
			set
			{
				this.Codebooks[Thread.CurrentThread.CurrentUICulture] = value;
			}
		}

		/// <summary>
		/// Picks, among the cultures that already have a codebook, the one that best matches
		/// GetRelevantCultures.
		/// </summary>
		public CultureInfo DefaultCodebookCulture
		{
			get
			{
				// Note: this must use the primary culture for a questionnaire in the selection
				return CultureAssist.GetMostRelevantCulture(this.Codebooks.Keys, this.GetRelevantCultures());
			}
		}

		private IDictionary ConsentsMap
		{
			get
			{
				if (consentsMap == null)
					consentsMap = new ListDictionary();

				return consentsMap;
			}
			// Clearing the wrapper forces Consents to rewrap this new map; without that, Consents
			// would keep showing the old one.
			set
			{
				consentsMap = value;
				consents = null;
			}
		}

		public virtual IDictionary<CultureInfo, string> Consents
		{
			get
			{
				// The wrapper is cached and rebuilt only after ConsentsMap is replaced.
				if (consents == null)
					consents = new IDictionaryWrapper<CultureInfo, string>(ConsentsMap);

				return consents;
			}
		}

		/// <summary>
		/// Reads by PrimaryCulture and writes by the thread's UI culture, as Codebook does.
		/// </summary>
		public string Consent
		{
			get { return GetMostRelevantLocalResource(Consents); }
			set { Consents[Thread.CurrentThread.CurrentUICulture] = value; }
		}

		/// <summary>
		/// Uses the same lazy-map and wrapper-reset pattern as ConsentsMap.
		/// </summary>
		private IDictionary IntroductionsMap
		{
			get
			{
				if (introductionsMap == null)
					introductionsMap = new ListDictionary();

				return introductionsMap;
			}
			set
			{
				introductionsMap = value;
				introductions = null;
			}
		}

		public virtual IDictionary<CultureInfo, string> Introductions
		{
			get
			{
				if (introductions == null)
					introductions = new IDictionaryWrapper<CultureInfo, string>(IntroductionsMap);

				return introductions;
			}
		}

		public string Introduction
		{
			get { return GetMostRelevantLocalResource(Introductions); }
			set { Introductions[Thread.CurrentThread.CurrentUICulture] = value; }
		}

		/// <summary>
		/// Uses the same lazy-map and wrapper-reset pattern as ConsentsMap.
		/// </summary>
		private IDictionary ClosingStatementsMap
		{
			get
			{
				if (closingStatementsMap == null)
					closingStatementsMap = new ListDictionary();

				return closingStatementsMap;
			}
			set
			{
				closingStatementsMap = value;
				closingStatements = null;
			}
		}

		public virtual IDictionary<CultureInfo, string> ClosingStatements
		{
			get
			{
				if (closingStatements == null)
					closingStatements = new IDictionaryWrapper<CultureInfo, string>(ClosingStatementsMap);

				return closingStatements;
			}
		}

		public string ClosingStatement
		{
			get { return GetMostRelevantLocalResource(ClosingStatements); }
			set { ClosingStatements[Thread.CurrentThread.CurrentUICulture] = value; }
		}

		public string Css
		{
			get { return css; }
			set { css = value; }
		}

		public int GroupOptionsFrequency
		{
			get { return groupOptionsFrequency; }
			set { groupOptionsFrequency = value; }
		}

		public bool GroupOptionsOnLeft
		{
			get { return groupOptionsOnLeft; }
			set { groupOptionsOnLeft = value; }
		}

		/// <summary>
		/// Feeds DefaultCodebookCulture and every singular localized getter, so an override changes
		/// the fallback order for all of them.
		/// </summary>
		protected virtual CultureInfo[] GetRelevantCultures()
		{
			// Note: this must use the primary culture for a questionnaire in the selection
			return CultureAssist.GetRelevantCultures(PrimaryCulture);
		}

		protected T GetMostRelevantLocalResource<T>(IDictionary<CultureInfo, T> dictionary)
		{
			return CultureAssist.GetMostRelevantLocalResource(dictionary, this.GetRelevantCultures());
		}

		#region Methods

		/// <summary>
		/// Returns an evaluation linked to this questionnaire; nothing here persists it.
		/// </summary>
		public virtual Evaluation StartEvaluation()
		{
			return new Evaluation()
			{
				Questionnaire = this
			};
		}

		/// <summary>
		/// Converts this questionnaire to a stream of XSL-FO tags.
		/// </summary>
		/// <returns></returns>
		public Stream ToFO()
		{
			// Goes through FOEngine, which creates the StandardFO engine on first use when none
			// was set.
			return this.ToFO(false);
		}

		/// <summary>
		/// Converts this questionnaire to a stream of XSL-FO tags.
		/// </summary>
		/// <param name="monochrome"></param>
		/// <returns></returns>
		public Stream ToFO(bool monochrome)
		{
			return FOEngine.ToFO(monochrome);
		}

		public void ToFO(Stream outStream)
		{
			this.ToFO(outStream, false);
		}

		public void ToFO(Stream outStream, bool monochrome)
		{
			FOEngine.ToFO(outStream, monochrome);
		}

		public Stream ToPdf()
		{
			return this.ToPdf(false);
		}

		public Stream ToPdf(bool monochrome)
		{
			// Unlike FO output, no default PDF engine is created, so one must be assigned first.
			if (PdfEngine == null)
				throw new InvalidOperationException(Resources.PdfEngineRequired);

			return this.PdfEngine.ToPdf(monochrome);
		}

		public void ToPdf(Stream outStream)
		{
			this.ToPdf(outStream, false);
		}

		public void ToPdf(Stream outStream, bool monochrome)
		{
			if (PdfEngine == null)
				throw new InvalidOperationException(Resources.PdfEngineRequired);

			PdfEngine.ToPdf(outStream, monochrome);
		}

		/// <summary>
		/// Searches the codebook for the variable metadata requested
		/// </summary>
		/// <param name="var"></param>
		public void FillMetadata(MetaData.VarMetaData var)
		{
			// The variable is looked up in the codebook chosen for the current cultures, not in
			// any other culture's codebook.
			if (var == null)
				throw new ArgumentNullException("var");

			// Go out to our codebook and find the information
			XPathNavigator varElement = Codebook.FindVariableByName(var.Name);
			// An unknown name raises ArgumentOutOfRangeException carrying that name as the actual
			// value.
			if (varElement == null)
			{
				throw new ArgumentOutOfRangeException("var", var.Name, "Could not find a variable in this codebook to match the desired name.");
			}

			// Set the label and each category's values & labels
			var.Label = Ddi.SelectSingleNode("ddi:labl", varElement).Value;

			// Each catgry adds one entry keyed by its parsed catValu; for example, catValu "2"
			// with labl "Agree" sets var[2] to "Agree". A non-numeric catValu makes
			// Convert.ToInt32 throw FormatException.
			XPathNodeIterator catgryElements = Ddi.Select("ddi:catgry", varElement);
			while (catgryElements.MoveNext())
			{
				XPathNavigator catElement = catgryElements.Current;
				int catValue = Convert.ToInt32(Ddi.SelectSingleNode("ddi:catValu", catElement).Value);
				string catLabel = Ddi.SelectSingleNode("ddi:labl", catElement).Value;

				var[catValue] = catLabel;
			}
		}

		/// <summary>
		/// Because this is an iterator, the codebook check and column setup run on the first
		/// MoveNext, not at call time. Rows are yielded without being added to dataTable.Rows.
		/// </summary>
		public IEnumerable<DataRow> GetDataTable(INAssessManager mgr)
		{
			if (Codebook == null)
			{
				throw new InvalidOperationException("Codebook must be provided before a DataTable can be produced.");
			}

			// Codebook columns come first; the extra columns are appended afterwards.
			DataTable dataTable = Codebook.BuildDataTable();

			this.AddExtraDataTableColumns(mgr, dataTable);

			// Iterate over all results for this questionnaire, building a DataRow by DataRow
			// until all are complete.
			foreach (Evaluation evaluation in mgr.GetDataSetEvaluations(Id))
			{

				DataRow row = dataTable.NewRow();
				// The extras hook runs first; a column it leaves unfilled and that is not
				// read-only takes the response stored under its column name. For example, column
				// "Q1" receives Responses["Q1"], and null becomes DBNull.
				foreach (DataColumn column in dataTable.Columns)
				{
					if (!AddExtraDataTableData(mgr, row, column, evaluation) && !column.ReadOnly)
						row[column] = NullToDBNullFilter(evaluation.Responses[column.ColumnName]);
				}

				yield return row;
			}
		}

		protected static object NullToDBNullFilter(object value)
		{
			if (value != null)
				return value;
			else
				return DBNull.Value;   // DataSets want NULL to be DBNull
		}

		/// <summary>
		/// Adds EvaluationId as the table's primary key; a codebook column already named
		/// EvaluationId would make Add throw DuplicateNameException.
		/// </summary>
		protected virtual void AddExtraDataTableColumns(INAssessManager mgr, DataTable dataTable)
		{
			if (mgr == null)
				throw new ArgumentNullException("mgr");

			if (dataTable == null)
				throw new ArgumentNullException("dataTable");

			DataColumn idColumn = dataTable.Columns.Add("EvaluationId", typeof(int));
			dataTable.PrimaryKey = new DataColumn[] { idColumn };
		}

		/// <summary>
		/// Returning true tells GetDataTable the cell is filled, so the response lookup is skipped;
		/// overrides that add columns must fill them here too.
		/// </summary>
		protected virtual bool AddExtraDataTableData(INAssessManager mgr, DataRow row, DataColumn column, Evaluation evaluation)
		{
			if (mgr == null)
				throw new ArgumentNullException("mgr");

			if (row == null)
				throw new ArgumentNullException("row");

			if (column == null)
				throw new ArgumentNullException("column");

			if (evaluation == null)
				throw new ArgumentNullException("evaluation");

			switch (column.ColumnName)
			{
				case "EvaluationId":
					row[column] = evaluation.Id;
					return true;
				default:
					return false;
			}
		}

		#endregion

		public virtual IDictionary<CultureInfo, Ddi> Codebooks
		{
			get
			{
				if (this.codebooks == null)
				{
					this.codebooks = new IDictionaryWrapper<CultureInfo, Ddi>(CodebooksSet);
				}

				return codebooks;
			}
		}

		private IDictionary CodebooksSet
		{
			get
			{
				if (codebooksSet == null)
					codebooksSet = new ListDictionary();
				return codebooksSet;
			}
			set
			{
				codebooksSet = value;
				codebooks = null;
			}
		}

		protected IList AssessmentsList
		{
			get
			{
				if (assessmentsList == null)
					assessmentsList = new List<object>();
				return assessmentsList;
			}
			set
			{
				assessmentsList = value;
				assessments = null;
			}
		}

		public virtual TwoWayList<Assessment, Questionnaire> Assessments
		{
			get
			{
				if (this.assessments == null)
					this.assessments = new TwoWayList<Assessment, Questionnaire>(this, this.AssessmentsList);

				return this.assessments;
			}
		}

		ITwoWayCollection<Assessment, Questionnaire> IReferenceableParent<Assessment, Questionnaire>.ContainingCollection
		{
			get { return Assessments; }
		}

		#region Equals and GetHashCode
		public override bool Equals(object obj)
		{
			Questionnaire questionnaire = obj as Questionnaire;
			if (questionnaire == null)
				return false;

			// We only want to use object identity equality if BOTH objects are in the "new" state.
			if (this.Id == 0 && questionnaire.Id == 0)
			{
				return (object)this == (object)questionnaire;
			}

			// Two distinct saved instances with the same Id are equal.
			return this.Id == questionnaire.Id;
		}

		public override int GetHashCode()
		{
			// Because new entities may have the same Id, we must not take advantage of it when they are
			// in the "new" state.
			if (Id == 0)
				return base.GetHashCode();

			// DeclaringType is Questionnaire even for subclasses, so Id 7 always hashes
			// "NAssess.Evaluating.Questionnaire#7".
			string identifier = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + Id.ToString();
			return identifier.GetHashCode();
		}
		#endregion
	}
}
