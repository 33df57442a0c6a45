namespace NAssess.Reporting {
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using NerdBank.Tools;
	using NAssess.Engines.Reporting;

	/// <summary>
	/// Represents a report template picked by the Assessment designer.
	/// </summary>
	public class ReportTemplate {
		/// <summary>
		/// Initializes a new instance of the <see cref="ReportTemplate"/> class.
		/// </summary>
		/// <remarks>
		/// For use by the NHibernate class.
		/// </remarks>
		private ReportTemplate() {
		}

		/// <summary>
		/// Goes through the Xml setter, so the document is validated and may throw
		/// ArgumentException.
		/// </summary>
		public ReportTemplate(XmlDocument xml) {
			this.Xml = xml;
		}

		private int id;

		public int Id {
			get { return id; }
			private set { id = value; }
		}

		private string xmlString;
		private XmlDocument xml;

		/// <summary>
		/// Gets the XML string.
		/// </summary>
		/// <value>The XML string.</value>
		public string XmlString {
			get {
				// The text is computed from the document on first read and kept until either
				// property is set.
				if (xmlString == null) {
					if (xml != null) xmlString = xml.OuterXml;
				}
				return xmlString;
			}
			set {
				// Setting the text clears both parsed forms so they are rebuilt from it; this path
				// runs no validation.
				xmlString = value;
				xml = null;
				xpath = null;
			}
		}

		public XmlDocument Xml {
			get {
				if (xml == null && xmlString != null) {
					xml = new XmlDocument();
					// With no resolver, LoadXml fetches no external resources.
					xml.XmlResolver = null;
					xml.LoadXml(xmlString);
				}

				return xml;
			}
			set {
				// Validation runs before any field changes, so a rejected document leaves the
				// template as it was.
				ValidateTemplate(value);

				xml = value;
				// The text is rebuilt from the new document on its next read.
				xmlString = null;
				xpath = null;
			}
		}

		private XPathDocument xpath;
		public XPathDocument XPath {
			get {
				if (xpath == null) {
					// Read through XmlString, so a template holding only a document is serialized
					// first; the result is kept until either property is set.
					if (this.XmlString != null) {
						XmlReaderSettings readerSettings = new XmlReaderSettings();
						// DTDs are parsed, but with no resolver no external file is read.
						readerSettings.DtdProcessing = DtdProcessing.Parse;
						readerSettings.XmlResolver = null;
						using (XmlReader reader = XmlReader.Create(new StringReader(this.XmlString), readerSettings)) {
							xpath = new XPathDocument(reader);
						}
					}
				}

				return xpath;
			}
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="NAssess.Reporting.ReportTemplate"/> to <see cref="System.Xml.XmlDocument"/>.
		/// </summary>
		/// <param name="template">The template.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator XmlDocument(ReportTemplate template) {
			// A null template converts to a null document rather than throwing.
			return template != null ? template.Xml : null;
		}

		/// <summary>
		/// Validates the specified candidate replacement XML document.
		/// </summary>
		/// <param name="value">The candidate replacement.</param>
		/// <exception cref="ArgumentException">Thrown if the candidate replacement does
		/// not pass tests.</exception>
		protected virtual void ValidateTemplate(XmlDocument value) {
			XmlReaderSettings settings = new XmlReaderSettings();
			using (XmlReader schema = new XmlTextReader(EmbeddedResources.GetFileStreamFromAssembly("/schema/Report.xsd", "NAssess"))) {
				settings.Schemas.Add(ReportingTools.NAssessReportingNamespace, schema);
			}
			settings.ValidationType = ValidationType.Schema;
			// Schema errors are collected rather than thrown, so all of them are reported in one
			// message.
			settings.ValidationEventHandler += new ValidationEventHandler(report_ValidationEventHandler);
			// Validates the serialized text, the same form XmlString would store.
			using (XmlReader reader = XmlReader.Create(new StringReader(value.OuterXml), settings)) {
				/// This line does the actual work of validating the replacement against the schema.
				XmlDocument doc = new XmlDocument();
				doc.PreserveWhitespace = true;
				// Reset before each load so errors from an earlier validation do not carry over.
				xmlValidationErrors = new StringBuilder();
				doc.Load(reader);
				if (xmlValidationErrors.Length > 0) {
					throw new ArgumentException(string.Format(Resources.ReportValidationErrorSummary, xmlValidationErrors));
				}
				// The root check runs only after the schema check passes.
				this.SuperValidateNewReportXml(doc);
			}
		}

		private StringBuilder xmlValidationErrors;

		private void report_ValidationEventHandler(object sender, ValidationEventArgs e) {
			xmlValidationErrors.Append(e.Message + "\n");
		}

		/// <summary>
		/// Verifies that the report template meets more constraints than
		/// what the XML Schema offers.
		/// </summary>
		/// <param name="newReport">The new report.</param>
		protected virtual void SuperValidateNewReportXml(XmlDocument newReport) {
			// The root must be "report" in the NAssess reporting namespace, whatever the schema
			// allows.
			if (newReport.DocumentElement.LocalName != "report" || newReport.DocumentElement.NamespaceURI != ReportingTools.NAssessReportingNamespace) {
				throw new ArgumentException(Resources.ReportValidationExpectedRootTag);
			}
		}

		/// <summary>
		/// Adds the NAssess and other needed namespace mappings to an
		/// <see cref="XmlNamespaceManager"/> instance.
		/// </summary>
		/// <param name="nsmgr">The XmlNamespaceManager instance to add mappings to.</param>
		protected internal static void AddNamespaces(XmlNamespaceManager nsmgr) {
			if (nsmgr == null) throw new ArgumentNullException("nsmgr");

			nsmgr.AddNamespace("nassess", ReportingTools.NAssessReportingNamespace);
			nsmgr.AddNamespace("xhtml", ReportingTools.XHtmlNamespace);
		}

		/// <summary>
		/// Creates an instance of an <see cref="XmlNamespaceManager"/> fully
		/// loaded with NAssess and other needed namespace mappings.
		/// </summary>
		/// <param name="nameTable">The name table the new XmlNamespaceManager uses.</param>
		protected internal static XmlNamespaceManager AddNamespaces(XmlNameTable nameTable) {
			if (nameTable == null) throw new ArgumentNullException("nameTable");

			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(nameTable);
			AddNamespaces(namespaceManager);

			return namespaceManager;
		}

		/// <summary>
		/// Creates an instance of an <see cref="XmlNamespaceManager"/> fully
		/// loaded with NAssess and other needed namespace mappings.
		/// </summary>
		/// <param name="node">The node to inspect for its namespace table.</param>
		protected internal static XmlNamespaceManager AddNamespaces(XmlNode node) {
			if (node == null) throw new ArgumentNullException("node");

			XmlDocument doc = node as XmlDocument;
			// A document has no OwnerDocument, so its own name table is used.
			return AddNamespaces(doc != null ? doc.NameTable : node.OwnerDocument.NameTable);
		}

		/// <summary>
		/// Creates an instance of an <see cref="XmlNamespaceManager"/> fully
		/// loaded with NAssess and other needed namespace mappings.
		/// </summary>
		/// <param name="nodeList">The NodeList to inspect for its namespace table.</param>
		protected internal static XmlNamespaceManager AddNamespaces(XmlNodeList nodeList) {
			if (nodeList == null) throw new ArgumentNullException("nodeList");
			// An empty list has no document to take a name table from, so the result is null
			// rather than a manager.
			if (nodeList.Count == 0) return null;

			return AddNamespaces(nodeList[0].OwnerDocument.NameTable);
		}

		/// <summary>
		/// Creates an instance of an <see cref="XmlNamespaceManager"/> fully
		/// loaded with NAssess and other needed namespace mappings.
		/// </summary>
		/// <param name="navigator">The navigator to inspect for its namespace table.</param>
		protected internal static XmlNamespaceManager AddNamespaces(XPathNavigator navigator) {
			if (navigator == null) throw new ArgumentNullException("navigator");

			return AddNamespaces(navigator.NameTable);
		}

		public static XPathNodeIterator Select(string xpath, XPathNavigator startNode) {
			if (xpath == null || xpath.Length == 0) throw new ArgumentNullException("xpath");
			if (startNode == null) throw new ArgumentNullException("startNode");

			XPathExpression expression = startNode.Compile(xpath);
			// Binds the nassess and xhtml prefixes so the expression may use them.
			expression.SetContext(AddNamespaces(startNode));
			return startNode.Select(expression);
		}

		public XPathNodeIterator Select(string xpath) {
			// Throws NullReferenceException when the template holds no XML, since XPath is null
			// then.
			return Select(xpath, this.XPath.CreateNavigator());
		}

		public static XPathNavigator SelectSingleNode(string xpath, XPathNavigator startNode) {
			XPathNodeIterator matches = Select(xpath, startNode);
			// Gives the first match, or null when nothing matches.
			return matches.MoveNext() ? matches.Current : null;
		}

		public XPathNavigator SelectSingleNode(string xpath) {
			return SelectSingleNode(xpath, this.XPath.CreateNavigator());
		}

		public override bool Equals(object obj) {
			ReportTemplate other = obj as ReportTemplate;
			if (other == null) return false;

			// If both have not been saved yet, then compare with a reference compare
			else if (this.Id == 0 && other.Id == 0) return this == other;

			// Otherwise, we can always compare with simple IDs.
			else return this.Id == other.Id;
		}

		/// <summary>
		/// A template's hash code changes once it is saved and has an Id; a saved one hashes as,
		/// for example, "NAssess.Reporting.ReportTemplate#7".
		/// </summary>
		public override int GetHashCode() {
			if (this.Id == 0)
				return base.GetHashCode();
			else
				return (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + this.Id.ToString()).GetHashCode();
		}
	}
}
