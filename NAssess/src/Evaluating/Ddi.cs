namespace NAssess.Evaluating
{
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using System.Data;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;
    using System.Collections.Specialized;
	using NerdBank.Tools;
	using System.IO;
	using System.Reflection;
	using System.Globalization;

	/// <summary>A parsed DDI document.</summary>
	public class Ddi {
		public const string DdiUri="http://www.icpsr.umich.edu/DDI";
		/// <summary>An XPath filter for scale variable groups.</summary>
		protected const string ScaleVarGrpFilter="[@type='analysis'][@var or @varGrp]";
		private int id;
		private string xmlString;
		private System.Xml.XmlDocument xml;
		private System.Xml.XPath.XPathDocument xpath;
		private StringBuilder ddiValidationErrors;
		private System.Xml.XmlNamespaceManager namespaceManager;

		/// <summary>Caches references to variables in the Ddi, organized by their ddi:name attribute.</summary>
		/// <remarks>"Name" is currently a misnomer, as these nodes are really "var-grps".</remarks>
		protected Dictionary<string,XPathNavigator> VariableCache;
		/// <summary>Caches references to datatypes to avoid expensive linear searches.</summary>
		protected Dictionary<XPathNavigator,Type> VariableTypeCache=new Dictionary<XPathNavigator,Type>();


		//Don't allow a default constructor, because we don't support building Ddi's from scratch
		//yet, so we don't want mucking with an otherwise null Xml property.
		private Ddi(){}

		/// <summary>Initializes a new instance of the <see cref="Ddi"/> class.</summary>
		/// <param name="xml">The DDI XML.</param>
		public Ddi(XmlDocument xml) {
			this.Xml = xml;
		}

		private int Id {
			get {
				return this.id;
			}
			set {
				this.id=value;
			}
		}

		/// <summary>Gets or sets the XML string, a serialized version of the <see cref="Ddi"/>'s <see cref="Xml"/> XML DOM.</summary>
		public string XmlString {
			get {
				if (this.xmlString == null && this.xml != null) {
					this.xmlString = this.xml.OuterXml;
				}
				return this.xmlString;
			}
			// Assigning new text drops every value derived from the old document, so Xml, XPath,
			// the namespace manager and both caches are rebuilt lazily from this string. Unlike
			// the Xml setter, this path does not run ValidateDdi.
			set {
				this.xmlString=value;
				this.xml=null;
				this.xpath=null;
				this.namespaceManager=null;
				this.VariableCache=null;
				this.VariableTypeCache.Clear();
			}
		}

		/// <summary>Gets or sets the XML.</summary>
		/// <value>The XML.</value>
		/// <remarks>Stored in the DDI column as plain text, but handled in .NET as an XmlDocument.</remarks>
		public XmlDocument Xml {
			get {
				// The DOM is parsed lazily when only the string form is held, for example after
				// XmlString was assigned.
				if (this.xml == null && this.xmlString != null) {
					this.xml=new XmlDocument();
					this.xml.LoadXml(this.xmlString);
				}
				return this.xml;
			}
			private set {
				// Validation runs before any field changes, so an invalid document throws and
				// leaves the previous state untouched.
				ValidateDdi(value);
				this.xml = value;
				this.xmlString = null;
				this.xpath = null;
			}
		}

		/// <summary>Gets the XPath navigator for fast query processing.</summary>
		public XPathDocument XPath {
			get {
				// The XPathDocument is a read-only snapshot of XmlString. Navigators from it
				// reflect the text at the moment it was built.
				if (this.xpath == null && this.XmlString != null) {
					this.xpath=new XPathDocument(new StringReader(this.XmlString));
				}
				return this.xpath;
			}
		}

		/// <summary>Converts a <see cref="Ddi"/> to its <see cref="XmlDocument"/> automatically.</summary>
		/// <param name="ddi">The <see cref="Ddi"/>.</param>
		/// <returns>The DDI XML DOM, or null if <paramref name="ddi"/> is null.</returns>
		public static implicit operator XmlDocument(Ddi ddi) {
			return ddi==null ? null : ddi.Xml;
		}

		/// <summary>Prepares the data value for storage in a datarow, adding padding if necessary.</summary>
		/// <remarks>Be aware that a DataRow will throw an exception when given a string that's too long
		/// for the field it's intended for.  If that is the case, we simply truncate the string.</remarks>
		/// <param name="variableName">Name of the variable.</param>
		/// <param name="value">The value.</param>
		/// <returns>A safe value that can fit in a <see cref="DataRow"/>.</returns>
		public virtual object PrepareDataValue(string variableName, object value) {
			string stringValue = value as string;
			// Empty strings are stored as null, never as "".
			if (stringValue != null && stringValue.Length==0) {
				stringValue=null;
				value=null;
			}
			if (value==null) {
				return value;
			}
			// An unknown name makes nVar null, and GetDataTypeFromDdiVar then throws
			// ArgumentNullException. This call is outside the try, so that exception is not
			// swallowed.
			XPathNavigator nVar = this.FindVariableByName(variableName);
			Type type = GetDataTypeFromDdiVar(nVar);
			try {
				// Convert.ChangeType uses the current culture. A failure of any kind ends in the
				// catch. For int targets the value is rounded and retried, and for every other
				// type it becomes null.
				value=Convert.ChangeType(value,type);
				//truncate the string if appropriate
				if (type==typeof(string) && value != null) {
					stringValue=(string)value;
					XPathNavigator nWidth = SelectSingleNode("ddi:location/@width",nVar);
					// Example: "abcdef" with width 4 is stored as "abcd". Without a width
					// attribute the string is not cut.
					if (nWidth!=null && stringValue.Length > nWidth.ValueAsInt) {
						value=stringValue.Substring(0,nWidth.ValueAsInt);
					}
				}
			} catch {
				//The conversion to numeric failed.  It's possible the value wasn't an integer, so round and try converting again
				if (type==typeof(int)) {
					try {
						// Math.Round defaults to rounding half to even. "3.6" becomes 4, "2.5"
						// becomes 2 and "3.5" becomes 4.
						value=(int)Math.Round(Convert.ToSingle(value),0);
					} catch {
						value=null;
					}
				} else {
					value=null;
				}
			}
			return value;
		}

		/// <summary>Validates the provided DDI document and throws if it contains an error.</summary>
		/// <param name="ddi">The DDI.</param>
		protected virtual void ValidateDdi(System.Xml.XmlDocument ddi) {
			//Extract embedded schema files from the assembly into local memory
			//Read the DDI document in
			XmlReaderSettings settings=new XmlReaderSettings();
			// XmlSchemaSet.Add reads each schema while its reader is open, so the readers can be
			// closed before validation starts.
			using (XmlReader ddiSchema=new XmlTextReader(EmbeddedResources.GetFileStreamFromAssembly("/schema/ddi2.xsd", "NAssess")))
			using (XmlReader conditionalSchema=new XmlTextReader(EmbeddedResources.GetFileStreamFromAssembly("/schema/conditional.xsd", "NAssess"))) {
				settings.Schemas.Add(Ddi.DdiUri,ddiSchema);
				settings.Schemas.Add("http://schemas.example/conditional",conditionalSchema);
			}
			settings.ValidationType=ValidationType.Schema;
			// With a handler attached, the reader reports each schema error here instead of
			// throwing on the first one, so every error can be listed in a single exception.
			settings.ValidationEventHandler+=new ValidationEventHandler(ddiReader_ValidationEventHandler);
			// Schema validation happens only while reading, so the document is serialized and
			// re-parsed through a validating reader. The DOM passed in is never validated
			// directly, and the special checks below run on this re-parsed copy.
			using (XmlReader ddiReader=XmlReader.Create(new StringReader(ddi.OuterXml),settings)) {
				XmlDocument doc=new XmlDocument();
				doc.PreserveWhitespace=true;
				//Validate the document against the schema
				this.ddiValidationErrors=new StringBuilder();
				doc.Load(ddiReader);
				if (this.ddiValidationErrors.Length> 0) {
					throw new ArgumentException(string.Format(Resources.DdiValidationErrorSummary, ddiValidationErrors));
				}
				//Perform some special validation required by NAssess.
				SuperValidateNewDdi(doc);
			}
		}

		/// <summary>Runs DDI validation checks that are outside of the realm of schema.</summary>
		/// <remarks>This is a good place for additional verification of a DDI instance that
		/// needs special attention outside of standard XML validation.</remarks>
		/// <param name="newDdi">The new DDI.</param>
		protected virtual void SuperValidateNewDdi(XmlDocument newDdi) {
			CheckForDisplayVarGrp(newDdi);	//Verify that a "Page" display var group is declared.
			CheckSectionVarGrpsForNoVars(newDdi); //verify that no section display varGrp's have a var attribute
			CheckValues(newDdi);			//verify that no variable has a blank value
		}

		/// <summary>Verifies that no two ddi:var elements contain the same ddi:name attribute.</summary>
		/// <param name="ddi">The ddi to check.</param>
		internal virtual void CheckNoVarNameConflict(System.Xml.XmlDocument ddi) {
			XmlNamespaceManager nsmgr = Ddi.AddNamespaces(ddi);
			XmlNodeList nVars = ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var[@name]", nsmgr);
			foreach (XmlNode nVar in nVars) {
				// This runs one query per var, so the cost grows with the square of the number of
				// vars.
				if (ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var[@name='" + nVar.Attributes["name"].Value + "']", nsmgr).Count > 1) {
					throw new ArgumentException(nVar.Attributes["name"].Value, "Variable name is not unique within codebook.  No variable name can be used twice.");
				}
			}
		}

		/// <summary>Checks for the presence of 1 page display variable group.</summary>
		/// <param name="ddi">The ddi to check.</param>
		/// <exception cref="ArgumentException">if more than one &lt;varGrp type="display"&gt; node is found, or no nodes are found.</exception>
		protected virtual void CheckForDisplayVarGrp(XmlDocument ddi) {
			XmlNamespaceManager nsmgr = Ddi.AddNamespaces(ddi);
			XmlNodeList nodes=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='display']",nsmgr);
			// Both zero and more than one display group are rejected.
			if (nodes.Count != 1) {
				throw new ArgumentException(string.Format(Resources.ExactlyOneDisplayVarGroup,nodes.Count));
			}

			CheckForSectionVarGrpsInDisplayVarGrp(ddi,nodes[0]);
		}

		/// <summary>Checks that the display VarGrp is associated with only section VarGrps.</summary>
		/// <param name="ddi">The ddi to check.</param>
		/// <param name="displayNode">The display VarGrp node.</param>
		protected virtual void CheckForSectionVarGrpsInDisplayVarGrp(XmlDocument ddi, XmlNode displayNode) {
			XmlNamespaceManager nsmgr = Ddi.AddNamespaces(ddi);
			if (displayNode.Attributes["varGrp"]==null) {
				throw new ArgumentException(Resources.DisplayVarGrpRequiresVarGrpAttribute);
			}
			string[] sectionVarGrpIds = StringUtilities.Tokenize(displayNode.Attributes["varGrp"].Value);
			XmlNode node;
			foreach (string sectionVarGrpId in sectionVarGrpIds) {
				node = ddi.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@ID='" + sectionVarGrpId + "']", nsmgr);
				// Every ID in the display group's varGrp list must name a varGrp whose type is
				// "section".
				if (node == null || node.Attributes["type"].Value != "section") {
					throw new System.ArgumentException(string.Format(Resources.DdiValidationNonSectionDisplayVarGrp, sectionVarGrpId));
				}
			}
		}

		protected virtual void CheckSectionVarGrpsForNoVars(XmlDocument ddi) {
			XmlNamespaceManager nsmgr = Ddi.AddNamespaces(ddi);
			// Section groups may reference only other groups. Each offender is listed by ID in one
			// exception.
			XmlNodeList nodes=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='section'][@var]", nsmgr);
			if (nodes.Count==0) {
				return;
			}
			StringBuilder error=new StringBuilder();
			error.Append("The following varGrp type='section' nodes were found containing var attributes, which is not supported:\n");
			foreach (XmlNode node in nodes) {
				error.Append(node.Attributes["ID"].Value + "\n");
			}

			throw new ArgumentException(error.ToString());
		}

		protected virtual void CheckValues(XmlDocument ddi) {
			XmlNamespaceManager nsmgr = Ddi.AddNamespaces(ddi);
			XmlNodeList nodes=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var[ddi:catgry/ddi:catValu/text() = '']",nsmgr);
			if (nodes.Count==0) {
				return;
			}
			StringBuilder error=new StringBuilder();
			error.Append("The following variables were found with a blank value:\n");
			foreach (XmlNode node in nodes) {
				error.Append(node.Attributes["ID"].Value + "\n");
			}

			throw new ArgumentException(error.ToString());
		}

		private void ddiReader_ValidationEventHandler(object sender, ValidationEventArgs e) {
			ddiValidationErrors.Append(e.Message+"\n");
		}

		/// <summary>Verifies that the candidate DDI is similar in structure to the master DDI.</summary>
		/// <param name="masterDDI">The master DDI string.</param>
		/// <param name="candidateDDI">The candidate DDI string.</param>
		private void verifySimilarFormDDI(string masterDDI, string candidateDDI) {
			XmlDocument doc1 = new XmlDocument();
			XmlDocument doc2 = new XmlDocument();
			doc1.LoadXml(masterDDI);
			doc2.LoadXml(candidateDDI);

			XmlNode node1, node2;
			node1 = doc1.SelectSingleNode("/ddi:codeBook/ddi:dataDscr", Ddi.AddNamespaces(doc1));
			node2 = doc2.SelectSingleNode("/ddi:codeBook/ddi:dataDscr", Ddi.AddNamespaces(doc2));

			if (!isNodeSimilarInForm(node1, node2)) {
				throw new ArgumentException(Resources.DdiValidationNonmatchingStructure);
			}
		}

		/// <summary>Determines whether the 2 specified nodes are similar in form by examining their attributes and structure.</summary>
		/// <param name="n1">The n1.</param>
		/// <param name="n2">The n2.</param>
		/// <returns>
		/// 	<c>true</c> if [is node similar in form] [the specified n1]; otherwise, <c>false</c>.
		/// </returns>
		private bool isNodeSimilarInForm(XmlNode n1, XmlNode n2) {
			// Only element layout is compared: child counts, plus attribute names in order,
			// recursively. Values and text are ignored, so var ID="a" and var ID="b" match.
			// Listing the same attributes in a different order does not match. Nodes without an
			// attribute collection, such as text, compare equal without looking at their children.
			if (n1.Attributes == null && n2.Attributes == null) {
				return true;
			} else if ((n1.Attributes == null) != (n2.Attributes == null)) {
				return false;
			}

			if (n1.ChildNodes.Count != n2.ChildNodes.Count) {
				return false;
			}
			if (n1.Attributes.Count != n2.Attributes.Count) {
				return false;
			}
			for (int i=0; i<n1.Attributes.Count; i++) {
				if (n1.Attributes[i].Name != n2.Attributes[i].Name) {
					return false;
				}
			}
			for (int i=0; i<n1.ChildNodes.Count; i++) {
				if (!isNodeSimilarInForm(n1.ChildNodes[i],n2.ChildNodes[i])) {
					return false;
				}
			}

			return true;
		}

		public static void PrepareEssentialVarGrps(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) nsmgr=AddNamespaces(ddi);
			XmlElement dataDscr=ddi.SelectSingleNode("/ddi:codeBook/ddi:dataDscr",nsmgr) as XmlElement;
			if (dataDscr==null) throw new ApplicationException(string.Format(Resources.DdiValidationMissingSection,"/ddi:codeBook/ddi:dataDscr"));

			XmlElement nDisplayVarGrp=ddi.CreateElement("ddi","varGrp",DdiUri);
			XmlElement nPage1VarGrp=ddi.CreateElement("ddi","varGrp",DdiUri);

			// This must run while the two new varGrp elements are still detached, because
			// CreateVarGrpWithAllVarGrps lists every varGrp it can select in the document, and
			// those two would otherwise list themselves.
			XmlElement group0=CreateVarGrpWithAllVariables(ddi,nsmgr);

			nPage1VarGrp.SetAttribute("type","section");
			nPage1VarGrp.SetAttribute("ID","Page1");
			nPage1VarGrp.SetAttribute("varGrp",group0.GetAttribute("ID"));
			SetLabelOfVarOrVarGrp(nPage1VarGrp,nsmgr,"Page 1");

			nDisplayVarGrp.SetAttribute("type","display");
			nDisplayVarGrp.SetAttribute("varGrp",nPage1VarGrp.GetAttribute("ID"));
			SetLabelOfVarOrVarGrp(nDisplayVarGrp,nsmgr,"Display order");

			// Each insert goes before the original first child, so the final order is display,
			// Page1, group0, then the old content. If dataDscr is empty, firstVarNode is null and
			// InsertBefore appends instead.
			XmlNode firstVarNode=dataDscr.FirstChild;
			dataDscr.InsertBefore(nDisplayVarGrp,firstVarNode);
			dataDscr.InsertBefore(nPage1VarGrp,firstVarNode);
			dataDscr.InsertBefore(group0,firstVarNode);	//insert this last so everything gets sandwiched in before it
		}

		/// <summary>Groups variables together if they are next to each other in the DDI document and claim to be similar.</summary>
		/// <param name="ddi">The ddi to work on.</param>
		/// <param name="nsmgr">The namespace manager for XPath queries.</param>
		/// <returns>The number of varGrps that were added for the newly grouped variables.</returns>
		public static int GroupSimilarVariables(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			
			XmlNodeList varNodes=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var",nsmgr);
			
			//this string builds the list of variables, and is reset whenever a large enough gap in continuity is found
			StringBuilder varLumpList=new StringBuilder(150);

			XmlElement nLastVarNode=null;
			XmlNodeList lastVarCatgryList=null;

			int groupSuffix=0;	//the suffix for each generated group
			// Variables are walked in document order. A run keeps growing while each variable has
			// the same varFormat type as the previous one and the same number of categories, with
			// matching trimmed catValu and labl at each position. Every var needs varFormat/@type,
			// and every catgry needs a catValu and a labl, or the comparison dereferences null.
			foreach (XmlElement nVar in varNodes) {
				XmlNodeList thisVarCatgryList=nVar.SelectNodes("ddi:catgry",nsmgr);
				bool isSimilar=true;
				
				//Examine the variable to determine if it is similar to the last
				if (nLastVarNode != null) {
					isSimilar &= nLastVarNode.SelectSingleNode("ddi:varFormat/@type",nsmgr).Value == nVar.SelectSingleNode("ddi:varFormat/@type",nsmgr).Value;
					isSimilar &= lastVarCatgryList.Count == thisVarCatgryList.Count;
					for (int i=0; isSimilar && i < thisVarCatgryList.Count; i++) {
						isSimilar &= thisVarCatgryList[i].SelectSingleNode("ddi:catValu",nsmgr).InnerText.Trim() == lastVarCatgryList[i].SelectSingleNode("ddi:catValu",nsmgr).InnerText.Trim();
						isSimilar &= thisVarCatgryList[i].SelectSingleNode("ddi:labl",nsmgr).InnerText.Trim() == lastVarCatgryList[i].SelectSingleNode("ddi:labl",nsmgr).InnerText.Trim();
					}
				}
				
				// A run closed in the middle of the list becomes a group only if it holds two or
				// more IDs, that is, if its text contains a space. Example: with A and B similar
				// and C different, reaching C writes "A B" and starts a new run at C.
				if (!isSimilar) {
					// This drops the trailing space that every Append adds.
					varLumpList.Length--;
					if (varLumpList.ToString().IndexOf(' ') >= 0) {
						DefineSimilarVarGrp(ddi,nsmgr,varLumpList.ToString(),nLastVarNode,++groupSuffix);
					}
					varLumpList.Length=0;
					nLastVarNode=null;
				}

				//If the last variable is null, then the current variable could be a start of a group
				//that might include all variables up until the next same variable.
				if (nLastVarNode == null || isSimilar) {
					varLumpList.Append(nVar.GetAttribute("ID")+ " ");
				}
				nLastVarNode=nVar;
				lastVarCatgryList=thisVarCatgryList;
			}
			
			//Don't forget to write out the var grp for any accumulated variables at the end of the list
			if (varLumpList.Length == 0) {
				return groupSuffix;
			}
			varLumpList.Length--;
			DefineSimilarVarGrp(ddi,nsmgr,varLumpList.ToString(),nLastVarNode,++groupSuffix);

			return groupSuffix;
		}

		/// <summary>Defines IVarGrp for the DDI, inserting it before the "dataDscr" node.</summary>
		/// <param name="ddi">The ddi.</param>
		/// <param name="nsmgr">The namespace manager.</param>
		/// <param name="vars">The space delimited list of variables that comprises this variable group.</param>
		/// <param name="lastVarNode">The last variable node in the group, that will determine whether this is a sequential (grid style) variable or not.</param>
		/// <param name="suffix">The suffix that will be appended to all variable group ID's that are generated by this method.</param>
		protected static void DefineSimilarVarGrp(XmlDocument ddi, XmlNamespaceManager nsmgr, string vars, XmlElement lastVarNode, int suffix) {
			if (vars==null) throw new ArgumentNullException("vars");
			if (lastVarNode==null) throw new ArgumentNullException("lastVarNode");
			string varGrpType="subject";
			//intellegently create the varType attribute.  Several numeric variables with categories make a grid.
			if (vars.IndexOf(' ') >= 0 && lastVarNode.SelectSingleNode("ddi:varFormat/@type",nsmgr).Value=="numeric" && lastVarNode.SelectNodes("ddi:catgry",nsmgr).Count > 0) {
				varGrpType="grid";
			}
			DefineVariableGroup(ddi,nsmgr,varGrpType+suffix.ToString(),varGrpType,vars,varGrpType+" "+suffix.ToString(),null);
		}

		/// <summary>Groups variables together when they are not next to each other in the DDI doc and are not already in a group.</summary>
		/// <param name="ddi">The ddi to work on.</param>
		/// <param name="nsmgr">The namespace manager for XPath queries.</param>
		/// <param name="startingGroupOffset">The ending group offset from the previous group locator function.</param>
		/// <returns>The number of varGrps that were added for the newly grouped variables.</returns>
		public static int GroupUngroupedVariables(XmlDocument ddi, XmlNamespaceManager nsmgr, int startingGroupOffset) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");

			//First map which variables are in which var groups
			//We can't use a XPath query to do this since variables can belong to multiple groups AND
			//not all groups have a var attribute.
			Dictionary<string,XmlElement> varsGrouped=new Dictionary<string,XmlElement>(ddi.SelectSingleNode("/ddi:codeBook/ddi:dataDscr",nsmgr).ChildNodes.Count);
			// A variable listed by several groups ends up mapped to the last one in document
			// order.
			foreach (XmlElement nVarGrp in ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@var]",nsmgr)) {
				foreach(string varId in StringUtilities.Tokenize(nVarGrp.GetAttribute("var"))) {
					varsGrouped[varId]=nVarGrp;
				}
			}

			//Look for all variables that can't be found in var groups and put them in artificial var groups
			XmlElement nLastValueVarGrp=null;
			StringBuilder varLumpList=new StringBuilder(300);
			
			int groupSuffix=startingGroupOffset;
			// Runs of ungrouped variables become subject groups, even runs of a single variable. A
			// run is inserted before the group of the next grouped variable. Example: A is
			// ungrouped, B is in grid1, C and D are ungrouped. "A" is placed before grid1, and "C
			// D" is placed before the first var.
			foreach (XmlElement nVar in ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var",nsmgr)) {
				if (!varsGrouped.ContainsKey(nVar.GetAttribute("ID"))) {
					varLumpList.Append(nVar.GetAttribute("ID") + " ");
				} else {
					nLastValueVarGrp=varsGrouped[nVar.GetAttribute("ID")];
					if (varLumpList.Length != 0) {
						//This variable was not previously in a group, but is now part of an existing group.
						varLumpList.Length--;
						DefineDissimilarVarGrp(ddi,nsmgr,varLumpList.ToString(),nLastValueVarGrp,++groupSuffix);
						varLumpList.Length=0;
					}
				}
			}

			//Don't forget to write out the var grp for any ungrouped variables at the end of the list
			if (varLumpList.Length != 0) {
				varLumpList.Length--;
				// The trailing run has no following group, so DefineVariableGroup places it before
				// the first var.
				DefineDissimilarVarGrp(ddi,nsmgr,varLumpList.ToString(),null,++groupSuffix);
			}

			return groupSuffix;
		}

		/// <summary>Defines the IVarGrp for the DDI, inserting it before the "dataDscr" node.</summary>
		/// <param name="ddi">The ddi.</param>
		/// <param name="nsmgr">The namespace manager.</param>
		/// <param name="vars">The space delimited list of variables that comprises this variable group.</param>
		/// <param name="beforeNode">The node to insert before.</param>
		/// <param name="suffix">The suffix that will be appended to all variable group ID's that are generated by this method.</param>
		protected static void DefineDissimilarVarGrp(XmlDocument ddi, XmlNamespaceManager nsmgr, string vars, XmlElement beforeNode, int suffix) {
			string varGrpType="subject";
			DefineVariableGroup(ddi,nsmgr,varGrpType+suffix.ToString(),varGrpType,vars,varGrpType+" "+suffix.ToString(),beforeNode);
		}

		public static void FixCommonVariableProblems(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) nsmgr=AddNamespaces(ddi);
			FixContinuousMultipleChoiceVars(ddi,nsmgr);
			FixNumericVariableLengths(ddi,nsmgr);
		}

		/// <summary>
		/// The order matters. The fixes change intrvl and widths, which similarity and data types
		/// depend on. Similar grouping runs before ungrouped grouping, so the second pass treats
		/// the new groups as already grouped. The essential groups come last, so group0 lists every
		/// varGrp added here.
		/// </summary>
		public static void PrepareDdiConvertedFromSpss(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) nsmgr=AddNamespaces(ddi);
			
			//Fix common errors in the DDI before doing the construction steps.
			FixCommonVariableProblems(ddi,nsmgr);

			//Add grouping based on similar variables
			int groupOffset=GroupSimilarVariables(ddi,nsmgr);
			//Add grouping based on ungrouped variables
			GroupUngroupedVariables(ddi,nsmgr,groupOffset);
		
			//Add in missing vital variable groups
			PrepareEssentialVarGrps(ddi,nsmgr);
		}

		/// <summary>Creates a XmlElement that varGrp element that contains a space delimited list of variables that are in the DDI document.</summary>
		/// <param name="ddi">The ddi document.</param>
		/// <param name="nsmgr">The XML namespace manager.</param>
		/// <returns>A newly generated var group element.</returns>
		private static XmlElement CreateVarGrpWithAllVariables(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");

			if (ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:varGrp",nsmgr).Count > 0) {
				return CreateVarGrpWithAllVarGrps(ddi,nsmgr);
			}
			XmlElement nGroup0=ddi.CreateElement("ddi","varGrp",DdiUri);
			nGroup0.SetAttribute("type","subject");
			// The ID is "group1" here but "group0" when groups already exist. The Page1 group
			// refers to whichever ID this returns.
			nGroup0.SetAttribute("ID","group1");
			XmlNodeList nVars=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var",nsmgr);
			StringBuilder varList=new StringBuilder(nVars.Count*8);

			foreach (XmlElement nVar in nVars) {
				varList.Append(nVar.GetAttribute("ID") + " ");
			}
			nGroup0.SetAttribute("var",varList.ToString());
			SetLabelOfVarOrVarGrp(nGroup0,nsmgr,"All variables");

			return nGroup0;
		}

		/// <summary>Creates a XmlElement that varGrp element that contains a space delimited list of varGrp's that are in the DDI document.</summary>
		/// <param name="ddi">The ddi document.</param>
		/// <param name="nsmgr">The XML namespace manager.</param>
		/// <returns>A newly generated var group element.</returns>
		private static XmlElement CreateVarGrpWithAllVarGrps(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");

			XmlElement nGroup0=ddi.CreateElement("ddi","varGrp",DdiUri);
			nGroup0.SetAttribute("type","subject");
			nGroup0.SetAttribute("ID","group0");
			XmlNodeList nVarGrps=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:varGrp",nsmgr);
			StringBuilder varGrpList=new StringBuilder(nVarGrps.Count*8);

			foreach (XmlElement nVarGrp in nVarGrps) {
				varGrpList.Append(nVarGrp.GetAttribute("ID") + " ");
			}
			nGroup0.SetAttribute("varGrp",varGrpList.ToString());
			SetLabelOfVarOrVarGrp(nGroup0,nsmgr,"All variables");

			return nGroup0;
		}

		/// <summary>Fixes variables that are "discreet" multi-choice variables lumped into a continuous variable.</summary>
		/// <param name="ddi">The DDI.</param>
		/// <param name="nsmgr">The namespace manager.</param>
		protected static void FixContinuousMultipleChoiceVars(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			// A numeric var marked continuous becomes discrete only if every catValu parses as an
			// int in the current culture. For example "1", "2", "3" qualify, but "1.5" throws and
			// the var stays contin. This later turns its column type from float to int.
			XmlNodeList nVars=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var[@intrvl='contin'][ddi:varFormat/@type='numeric'][ddi:catgry]",nsmgr);	//select all possible discrete variables
			foreach (XmlElement nVar in nVars) {
				try {
					foreach (XmlElement nCatValu in nVar.SelectNodes("ddi:catgry/ddi:catValu",nsmgr)) {
						int.Parse(nCatValu.InnerText.Trim());	//if it's not a number, throw exception.
					}
					nVar.SetAttribute("intrvl","discrete");
				} catch(FormatException) {
				} catch (OverflowException) {
				} catch (ArgumentNullException) {
				}
			}
		}

		/// <summary>Fixes incorrectly sized numeric variables.</summary>
		/// <param name="ddi">The DDI.</param>
		/// <param name="nsmgr">The namespace manager.</param>
		protected static void FixNumericVariableLengths(XmlDocument ddi, XmlNamespaceManager nsmgr) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			//Fix lengths for numeric variables (intentionally vague of what type of numeric variables this is targetting)
			XmlNodeList nVars=ddi.SelectNodes("/ddi:codeBook/ddi:dataDscr/ddi:var[ddi:varFormat/@type='numeric'][ddi:catgry]",nsmgr);	//select all possible discrete variables
			foreach (XmlElement nVar in nVars) {
				int maxLength=0;
				// The width becomes the longest trimmed catValu, replacing any existing width.
				// Example: "1", "10", "-5" give width 2. If every catValu is blank, the var is
				// left unchanged, because a width below 1 is rejected.
				foreach (XmlElement nCatValu in nVar.SelectNodes("ddi:catgry/ddi:catValu",nsmgr)) {
					maxLength=Math.Max(maxLength,nCatValu.InnerText.Trim().Length);
				}
				if (maxLength > 0) {
					SetLocationWidthOfVar(nVar,nsmgr,maxLength);
				}
			}
		}

		/// <summary>Sets a varGrp's label.</summary>
		/// <param name="varOrVarGroupNode">The varGrp node to work on.</param>
		/// <param name="nsmgr">The namespace manager used for XPath queries.</param>
		/// <param name="label">The label to set this varGrp to.</param>
		protected static void SetLabelOfVarOrVarGrp(XmlElement varOrVarGroupNode, XmlNamespaceManager nsmgr, string label) {
			if (varOrVarGroupNode==null) throw new ArgumentNullException("varOrVarGroupNode");
			if (varOrVarGroupNode.LocalName != "varGrp" && varOrVarGroupNode.LocalName != "var") throw new ArgumentOutOfRangeException("varOrVarGroupNode",varOrVarGroupNode.LocalName,Resources.VarOrVarGrpExpected);
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			if (label==null) throw new ArgumentNullException("label");
			XmlElement nLabel=(XmlElement)varOrVarGroupNode.SelectSingleNode("ddi:labl",nsmgr);
			if (nLabel==null) {
				// An existing labl is reused, and one is appended only when absent, so calling
				// this repeatedly never adds duplicate labels.
				nLabel=(XmlElement)varOrVarGroupNode.AppendChild(varOrVarGroupNode.OwnerDocument.CreateElement("ddi","labl",DdiUri));
			}
			nLabel.InnerText=label;
		}

		/// <summary>Sets the location width of variable.  If the location node is missing, it is added as a child to the given variable.</summary>
		/// <param name="variableNode">The variable node to work on.</param>
		/// <param name="nsmgr">The namespace manager for XPath queries.</param>
		/// <param name="width">The width of the variable column.</param>
		protected static void SetLocationWidthOfVar(XmlElement variableNode, XmlNamespaceManager nsmgr, int width) {
			if (variableNode==null) throw new ArgumentNullException("variableNode");
			if (variableNode.LocalName != "var") throw new ArgumentOutOfRangeException("variableNode",variableNode.LocalName,Resources.VariableNotFound);
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			if (width < 1) throw new ArgumentOutOfRangeException("width",width,Resources.PositiveValueRequired);
			
			XmlElement nLocation=(XmlElement)variableNode.SelectSingleNode("ddi:location",nsmgr);
			if (nLocation==null) {
				// A missing location element is created, so the width is always written.
				nLocation=(XmlElement)variableNode.AppendChild(variableNode.OwnerDocument.CreateElement("ddi","location",DdiUri));
			}
			nLocation.SetAttribute("width",width.ToString());
		}

		/// <summary>Defines a variable group for the DDI, inserting it before the "dataDscr" node.</summary>
		/// <param name="ddi">The DDI.</param>
		/// <param name="nsmgr">The namespace mgr.</param>
		/// <param name="id">The ID of the varGrp.</param>
		/// <param name="vars">The space delimited list of variables that comprises this variable group.</param>
		/// <param name="type">The varGrp type.</param>
		/// <param name="label">The varGrp's label.</param>
		/// <param name="nodeBefore">The node to insert before.</param>
		protected static void DefineVariableGroup(XmlDocument ddi, XmlNamespaceManager nsmgr, string id, string type, string vars, string label, XmlElement nodeBefore) {
			if (ddi==null) throw new ArgumentNullException("ddi");
			if (nsmgr==null) throw new ArgumentNullException("nsmgr");
			if (id==null || id.Length==0) throw new ArgumentNullException("id");
			if (type==null || type.Length==0) throw new ArgumentNullException("type");
			if (vars==null || vars.Length==0) throw new ArgumentNullException("vars");
			if (label==null) throw new ArgumentNullException("label");
			
			XmlElement nVarGrp=ddi.CreateElement("ddi","varGrp",DdiUri);
			Ddi.SetLabelOfVarOrVarGrp(nVarGrp,nsmgr,label);
			nVarGrp.SetAttribute("ID",id);
			nVarGrp.SetAttribute("type",type);
			nVarGrp.SetAttribute("var",vars);

			XmlElement nDataDscr=(XmlElement)ddi.SelectSingleNode("/ddi:codeBook/ddi:dataDscr",nsmgr);
			// Without an explicit node, the group goes before the first var, which keeps varGrps
			// ahead of vars. If there is no var either, InsertBefore(null) appends it at the end.
			if (nodeBefore==null) {
				nodeBefore=(XmlElement)nDataDscr.SelectSingleNode("ddi:var",nsmgr);
			}
			nDataDscr.InsertBefore(nVarGrp,nodeBefore);
		}

		protected XmlNamespaceManager NamespaceManager {
			get {
				if (this.namespaceManager==null) {
					this.namespaceManager=Ddi.AddNamespaces(this.Xml.NameTable);
				}
				return this.namespaceManager;
			}
		}

		/// <summary>Adds the namespaces to a <see cref="XmlNamespaceManager"/> if it doesn't already have it.  This method
		/// can be called multiple times on the same instance and it will only add it on once.</summary>
		/// <param name="namespaceManager">The namespace manager.</param>
		protected internal static void AddNamespaces(XmlNamespaceManager namespaceManager) {
			if (namespaceManager==null) throw new ArgumentNullException("namespaceManager");
			namespaceManager.AddNamespace("ddi",Ddi.DdiUri);
		}

		/// <summary>Creates a new XmlNamespaceManager that contains namespaces of DDI and anything else required.</summary>
		/// <param name="nameTable">The name table.</param>
		/// <returns>A XmlNamespaceManager that allows XPath queries to run against a DDI XmlDocument.</returns>
		protected internal static System.Xml.XmlNamespaceManager AddNamespaces(System.Xml.XmlNameTable nameTable) {
			if (nameTable==null) throw new ArgumentNullException("nameTable");
			XmlNamespaceManager namespaceManager=new XmlNamespaceManager(nameTable);
			AddNamespaces(namespaceManager);
			return namespaceManager;
		}

		/// <summary>Adds the list of namespaces required to run queries on DDI.</summary>
		/// <param name="node">The node.</param>
		/// <returns>A XmlNamespaceManager for use in performing XPath queries.</returns>
		protected internal static XmlNamespaceManager AddNamespaces(XmlNode node) {
			if (node==null) throw new ArgumentNullException("node");
			// A document's OwnerDocument is null, so its own NameTable is used.
			return Ddi.AddNamespaces(node is XmlDocument ? ((XmlDocument)node).NameTable : node.OwnerDocument.NameTable);
		}

		/// <summary>Adds the list of namespaces required to run queries on DDI.</summary>
		/// <param name="nodeList">A node list.</param>
		/// <returns>A XmlNamespaceManager for use in performing XPath queries.</returns>
		protected internal static XmlNamespaceManager AddNamespaces(XmlNodeList nodeList) {
			if (nodeList==null) throw new ArgumentNullException("nodeList");
			// An empty list gives null, which callers must handle.
			return nodeList.Count==0 ? null : AddNamespaces(nodeList[0].OwnerDocument.NameTable);
		}

		/// <summary>Adds namespaces listed dynamically by the iterator's current <see cref="XPathNavigator"/>.</summary>
		/// <param name="navigator">The XPath Navigator.</param>
		/// <returns>A XmlNamespaceManager for use in performing XPath queries.</returns>
		protected internal static XmlNamespaceManager AddNamespaces(XPathNavigator navigator) {
			if (navigator==null) throw new ArgumentNullException("navigator");
			return Ddi.AddNamespaces(navigator.NameTable);
		}

		/// <summary>Caches all the variables in a sorted dictionary organized by their ddi:name attribute.</summary>
		protected void GenerateVariableCache() {
			if (this.VariableCache==null) {
				this.VariableCache=new Dictionary<string,XPathNavigator>(150);
			}
			foreach (XPathNavigator nVar in FindAllVariables()) {
				// A missing name attribute gives the key "". If names repeat, the last var wins.
				// Existing entries are overwritten, never removed.
				this.VariableCache[nVar.GetAttribute("name",string.Empty)]=nVar;
			}
		}

		/// <summary>Finds all variables within the DDI doc.</summary>
		/// <returns>An XPathNodeIterator that can be safely enumerated.</returns>
		protected XPathNodeIterator FindAllVariables() {
			return this.Select("/ddi:codeBook/ddi:dataDscr/ddi:var");
		}

		/// <summary>Returns whether the DDI contains a variable with the same name as the supplied string.</summary>
		/// <param name="varName">The var name to test for.</param>
		/// <returns>True if the var is present, false if it is not.</returns>
		public bool ContainsVariable(string varName) {
			// The first call builds the cache, and from then on FindVariableByName answers from
			// the cache instead of querying the document.
			if (VariableCache==null) {
				GenerateVariableCache();
			}
			return VariableCache.ContainsKey(varName);
		}

		/// <summary>Returns whether the DDI contains a scale varGrp with the same id as the supplied string.</summary>
		/// <param name="scaleId">The scale id to test for.</param>
		/// <returns>True if the scale is present, false if it is not.</returns>
		public bool ContainsScale(string scaleId) {
			return FindScaleById(scaleId)!=null ? true : false;
		}

		/// <summary>Returns an <see cref="XPathNodeIterator"/> object for the name "xpath" from the NavigatorValues object.</summary>
		/// <param name="xpath">An XPath that XPathNavigator.Select() can process.</param>
		/// <param name="startNode">The XPathNavigator to start the XPath query from.</param>
		/// <returns>An XPathNodeIterator that can be safely enumerated.</returns>
		public static XPathNodeIterator Select(string xpath, XPathNavigator startNode) {
			if (xpath==null || xpath.Length==0) throw new ArgumentNullException("xpath");
			if (startNode==null) throw new ArgumentNullException("startNode");
			// The expression is compiled and given the ddi prefix on every call, so callers can
			// use "ddi:" without passing a resolver. Relative paths start at startNode.
			XPathExpression expr=startNode.Compile(xpath);
			expr.SetContext(AddNamespaces(startNode));
			return startNode.Select(expr);
		}

		/// <summary>Returns an XPathNodeIterator that iterates through the results of running the given XPath query against the document.</summary>
		/// <param name="xpath">The XPath to search for.</param>
		/// <returns>An iterator corresponding to all the matching nodes the query locates.</returns>
		public XPathNodeIterator Select(string xpath) {
			return Select(xpath,this.XPath.CreateNavigator());
		}

		/// <summary>Selects a single XPath node.</summary>
		/// <param name="xpath">The XPath query to run.</param>
		/// <returns>The node navigator.</returns>
		public static XPathNavigator SelectSingleNode(string xpath, XPathNavigator startNode) {
			XPathNodeIterator iterator=Select(xpath,startNode);
			return iterator.MoveNext() ? iterator.Current : null;
		}

		/// <summary>Selects a single XPath node from the document root.</summary>
		/// <param name="xpath">The XPath query to run.</param>
		/// <returns>The node navigator.</returns>
		public XPathNavigator SelectSingleNode(string xpath) {
			return SelectSingleNode(xpath,this.XPath.CreateNavigator());
		}

		/// <summary>Finds a variable in the DDI file given its name.</summary>
		/// <param name="varName">The variable name to search for.</param>
		/// <returns>An XmlElement if the variable is found, or null if it is not.</returns>
		public XPathNavigator FindVariableByName(string varName) {
			XPathNavigator nVar;
			if (this.VariableCache != null) {
				try {
					nVar=this.VariableCache[varName];
				} catch (KeyNotFoundException) {
					nVar=null;
				}
			} else {
				return this.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:var[@name='"+ varName +"']");
			}
			return nVar;
		}

		/// <summary>Ensures a given value for a variable meets the constraints of the DDI.</summary>
		/// <param name="variableName">The variable you're checking for.</param>
		/// <param name="value">The value to check for.</param>
		/// <exception cref="ArgumentOutOfRangeException">if the value does not comply with the rule set.</exception>
		public void CheckConstraints(string variableName, object value) {
			if (variableName==null) throw new ArgumentOutOfRangeException("variableName",variableName,Resources.VariableNotFound);
			XPathNavigator nVar=FindVariableByName(variableName);
			// A null value always passes. Values are checked only when the variable declares
			// valrng ranges, and a value that does not parse as a double is silently accepted.
			if (value==null) return;
			XPathNodeIterator validRanges=Select("ddi:valrng/ddi:range",nVar);
			XPathNodeIterator invalidRanges=Select("ddi:invalrng/ddi:range",nVar);
			
			if (validRanges.Count > 0) {
				//Jump out if this is not a number
				double val;
				if (!double.TryParse(value.ToString(),out val)) return;
				
				double min,max,minExclusive,maxExclusive;
				bool foundWithinRange=false;

				//Loop through the valid ranges and identify whether this value is in the list of legal ranges
				while (validRanges.MoveNext()) {
					fillRanges(validRanges.Current,out min,out max,out minExclusive,out maxExclusive);
					foundWithinRange |= isWithinRange(val,min,max,minExclusive,maxExclusive);
					if (foundWithinRange) break;
				}
				//If the value was found in no valid range, throw an exception
				if (!foundWithinRange) {
					throw new ArgumentOutOfRangeException("value",value,Resources.ValueOutsideCodebookAllowedRange);
				} else {
					//Now see if the value is in the disallowed range list
					while (invalidRanges.MoveNext()) {
						fillRanges(invalidRanges.Current,out min,out max, out minExclusive, out maxExclusive);
						if (isWithinRange(val, min,max,minExclusive,maxExclusive)) {
							throw new ArgumentOutOfRangeException("value",value,Resources.ValueInExplicitlyDisallowedRange);
						}
					}
				}
			}
		}

		/// <summary>Fills the ref params with the appropriate values from the nRange XML element.</summary>
		/// <param name="nRange">The nRange.</param>
		/// <param name="min">The min.</param>
		/// <param name="max">The max.</param>
		/// <param name="minExclusive">The min exclusive.</param>
		/// <param name="maxExclusive">The max exclusive.</param>
		private static void fillRanges(XPathNavigator nRange, out double min, out double max, out double minExclusive, out double maxExclusive) {
			string minBoundary=nRange.GetAttribute("min","");
			string maxBoundary=nRange.GetAttribute("max","");
			string minExBoundary=nRange.GetAttribute("minExclusive","");
			string maxExBoundary=nRange.GetAttribute("maxExclusive","");
			// A missing bound becomes NaN, which isWithinRange treats as unbounded. The bounds are
			// parsed in the current culture, and malformed text throws FormatException.
			min=minBoundary.Length > 0 ? double.Parse(minBoundary) : double.NaN;
			max=maxBoundary.Length > 0 ? double.Parse(maxBoundary) : double.NaN;
			minExclusive=minExBoundary.Length > 0 ? double.Parse(minExBoundary) : double.NaN;
			maxExclusive=maxExBoundary.Length > 0 ? double.Parse(maxExBoundary) : double.NaN;
		}

		/// <summary>Identifies whether the value given is within the min and max ranges provided.</summary>
		/// <param name="value">The value.</param>
		/// <param name="min">The min.</param>
		/// <param name="max">The max.</param>
		/// <param name="minExclusive">The min exclusive.</param>
		/// <param name="maxExclusive">The max exclusive.</param>
		/// <returns>
		/// <c>true</c> if [is within range] [the specified value]; otherwise, <c>false</c>.
		/// </returns>
		private static bool isWithinRange(double value, double min, double max, double minExclusive, double maxExclusive) {
			// A range with no bounds at all matches nothing rather than everything. Example:
			// minExclusive=0 with max=10 accepts 10 but rejects 0.
			if (double.IsNaN(min) && double.IsNaN(max) && double.IsNaN(minExclusive) && double.IsNaN(maxExclusive)) {
				return false;	//No ranges identified here.
			}
			bool isInRange=true;
			isInRange &= (double.IsNaN(min) || value>=min);
			isInRange &= (double.IsNaN(max) || value<=max);
			isInRange &= (double.IsNaN(minExclusive) || value>minExclusive);
			isInRange &= (double.IsNaN(maxExclusive) || value<maxExclusive);
			return isInRange;
		}

		/// <summary>Gets the variable list for a given page, optionally including "Other" fields, defined for a questionnaire.</summary>
		/// <remarks>This method will always return a non-null array, but it may be empty.</remarks>
		/// <param name="questionnairePage">The questionnaire page.  A number between 1 and of <see cref="PagesCount"/>.</param>
		/// <param name="includeOtherFields">if set to <c>true</c> [include other fields].</param>
		/// <returns>A string array that contains every variable to be displayed on the given page.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the requested page is less than zero or outside of the range of valid pages.</exception>
		protected internal string[] GetVarListForPage(int questionnairePage, bool includeOtherFields) {
			if (questionnairePage < 1) throw new ArgumentOutOfRangeException("questionnairePage",questionnairePage,"Should be between 1 and PagesCount.");
			//First determine the varGrp id within the displayvargrp that corresponds to the selected page.
			string[] questionnairePageGroups=this.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='display']/@varGrp").Value.Trim().Split(new char[]{' '});
			if (questionnairePage>questionnairePageGroups.Length) {
				throw new ArgumentOutOfRangeException("questionnairePage","Value is higher than last page.");
			}
			XPathNavigator nPageVarGrp=SelectSingleNode(string.Format("/ddi:codeBook/ddi:dataDscr/ddi:varGrp[@type='section'][@ID='{0}']",questionnairePageGroups[questionnairePage-1]));

			List<string> varList=new List<string>(10);
			GetVarsInVarGrp(nPageVarGrp,varList,includeOtherFields);
			return varList.ToArray();
		}

		/// <summary>Gets the variable list for a given "page" in a section varGrp.</summary>
		/// <param name="varGrpNode">The inheriting var-grp node.</param>
		/// <param name="varList">The list of variables to fill in additively.</param>
		/// <param name="includeOtherFields">if set to <c>true</c> [include other fields].</param>
		protected internal void GetVarsInVarGrp(XPathNavigator varGrpNode, IList<string> varList, bool includeOtherFields) {
			// Direct variables are added before nested groups, depth first, in attribute order. A
			// variable reached twice is added twice. The "../" lookups require vars and varGrps to
			// be siblings under dataDscr.
			if (varGrpNode.GetAttribute("var","").Length > 0) {
				string[] vars=varGrpNode.GetAttribute("var","").Trim().Split(' ');
				foreach(string var in vars) {
					XPathNavigator nVar=SelectSingleNode(string.Format("../ddi:var[@ID='{0}']",var),varGrpNode);
					// Character vars with category "other" are left out unless includeOtherFields
					// is set.
					if (includeOtherFields || SelectSingleNode("ddi:varFormat[@type='character' and @category='other']",nVar)==null) {	//means it's not an "other" field
						varList.Add(nVar.GetAttribute("name",""));
					}
				}
			}
			if (varGrpNode.GetAttribute("varGrp","").Length > 0) {
				string[] varGrps=varGrpNode.GetAttribute("varGrp","").Trim().Split(' ');
				foreach (string varGrp in varGrps) {
					XPathNavigator nVarGrp=SelectSingleNode(string.Format("../ddi:varGrp[@ID='{0}']",varGrp),varGrpNode);
					GetVarsInVarGrp(nVarGrp,varList,includeOtherFields);
				}
			}
		}

		protected internal XPathNodeIterator FindAllScales() {
			return this.Select("/ddi:codeBook/ddi:dataDscr/ddi:varGrp"+ScaleVarGrpFilter);
		}

		protected internal XPathNavigator FindScaleByIndex(int index) {
			if (index<1) throw new ArgumentOutOfRangeException("index",index,Resources.PositiveValueRequired);
			// The index is the XPath position among groups that already passed the filter, so 1 is
			// the first scale.
			return this.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp"+ScaleVarGrpFilter+"["+ index.ToString() +"]");
		}

		protected internal XPathNavigator FindScaleById(string scaleId) {
			if (scaleId==null || scaleId.Length==0) throw new ArgumentNullException("scaleId");
			return this.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:varGrp"+ScaleVarGrpFilter+"[@ID="+ StringUtilities.QuoteXPathString(scaleId) +"]");
		}

		/// <summary>Finds a variable given the IVar document-unique ID string.</summary>
		/// <param name="varId">The IVar ID string.</param>
		/// <returns>The IVar if found.</returns>
		protected XPathNavigator FindVarById(string varId) {
			if (varId==null || varId.Length==0) throw new ArgumentNullException("varId");
			return this.SelectSingleNode("/ddi:codeBook/ddi:dataDscr/ddi:var[@ID="+ StringUtilities.QuoteXPathString(varId) +"]");
		}

		/// <summary>Walks the <see cref="varGrp"/> and finds all variables that belong within it, including in sub-groups.</summary>
		/// <param name="scaleNode">The scale node.</param>
		/// <param name="variables">The variables array to return.</param>
		/// <param name="reversedVariableIdsList">A list of all variables that are "reversed" for purposes of this scale.</param>
		protected internal void GetAllVariablesInScale(XPathNavigator scaleNode, out XPathNavigator[] variables, out StringCollection reversedVariableIdsList) {
			if (scaleNode==null) throw new ArgumentNullException("scaleNode");
			if (!Ddi.IsScale(scaleNode)) throw new ArgumentOutOfRangeException("scaleNode",scaleNode.GetAttribute("ID",""),"Not a varGrp that defines a scale.");
			List<XPathNavigator> variablesList=new List<XPathNavigator>();
			reversedVariableIdsList=new StringCollection();
			this.GetAllVariablesInScale(scaleNode,variablesList,reversedVariableIdsList);
			variables=variablesList.ToArray();
		}

		/// <summary>Walks the <see cref="varGrp"/> and finds all variables that belong within it, including in sub-groups.</summary>
		/// <param name="scaleNode">The scale node.</param>
		/// <param name="variables">The list of variables to fill.</param>
		/// <param name="reversedVariables">The list of reversed variables to fill.</param>
		private void GetAllVariablesInScale(XPathNavigator scaleNode, IList<XPathNavigator> variables, StringCollection reversedVariables) {
			XPathNavigator nReversed=SelectSingleNode("ddi:concept[@vocab='reversed']",scaleNode);
			string varList=scaleNode.GetAttribute("var","");
			string reversedVarList=nReversed==null ? "" : nReversed.Value;	//nReversed.Value is equivalent to nReversed.SelectSingleNode("text()")
			string varGrps=scaleNode.GetAttribute("varGrp","");

			//Add all the variables that belong explicitly to this scale
			foreach(string varId in StringUtilities.Tokenize(varList)) {
				variables.Add(this.FindVarById(varId));
			}
			foreach (string varId in StringUtilities.Tokenize(reversedVarList)) {
				reversedVariables.Add(varId);
			}
			//Recursively invoke this method to find variables of sub-scales.
			foreach (string varGrpId in StringUtilities.Tokenize(varGrps)) {
				// Sub-groups are resolved through FindScaleById, so each one must itself be an
				// analysis varGrp with var or varGrp. Otherwise the lookup returns null and the
				// recursive call throws.
				GetAllVariablesInScale(this.FindScaleById(varGrpId),variables,reversedVariables);
			}
		}

		/// <summary>Validates whether a given varGrp defines a scale in this DDI document or not.</summary>
		/// <param name="varGrp">The var group.</param>
		/// <returns>true if this varGrp defines a scale.</returns>
		protected static bool IsScale(XPathNavigator varGrp) {
			if (varGrp==null) throw new ArgumentNullException("varGrp");
			// This checks only the namespace, the element name and type="analysis", so it accepts
			// some groups that ScaleVarGrpFilter would exclude.
			return varGrp.NamespaceURI==Ddi.DdiUri && varGrp.LocalName=="varGrp" && varGrp.GetAttribute("type","")=="analysis";
		}

		/// <summary>Creates and returns a new DataTable with variables for columns, inheriting their max lengths and naming as appropriate from the DDI.</summary>
		/// <returns>A freshly generated DataTable object.</returns>
		public DataTable BuildDataTable() {
			return BuildDataTable(false);
		}

		/// <summary>Creates and returns a new DataTable with variables and scales for columns, inheriting their max lengths and naming as appropriate from the DDI.</summary>
		/// <returns>A freshly generated DataTable object.</returns>
		public DataTable BuildDataTable(bool includeScales) {
			DataTable table=new DataTable(this.SelectSingleNode("/ddi:codeBook").GetAttribute("ID",string.Empty));
			// The invariant culture keeps the table's sorting and comparisons independent of the
			// machine's locale.
			table.Locale=CultureInfo.InvariantCulture;
			foreach(XPathNavigator variable in this.FindAllVariables()) {
				table.Columns.Add(ConstructDataColumnFromDdiVariable(variable));
			}
			if (includeScales) {
				foreach(XPathNavigator scale in this.FindAllScales()) {
					// Scale columns are nullable doubles named by the scale ID. An ID equal to a
					// variable name makes the column add throw.
					table.Columns.Add(scale.GetAttribute("ID",string.Empty),typeof(double)).AllowDBNull=true;
				}
			}
			return table;
		}

		/// <summary>Constructs a data column for a DataTable based on the DDI's variable node.</summary>
		/// <param name="variableNode">The variable node.</param>
		/// <returns></returns>
		protected DataColumn ConstructDataColumnFromDdiVariable(XPathNavigator variableNode) {
			if (variableNode==null) throw new ArgumentNullException("variableNode");
			DataColumn column=new DataColumn(variableNode.GetAttribute("name",string.Empty));
			column.AllowDBNull=true;
			SetDataTypeFromDdiVar(column,variableNode);
			return column;
		}

		/// <summary>Discovers the type of object to allow in this variable from examining the DDI document.</summary>
		/// <param name="variableNode">The variable node.</param>
		/// <returns>The data type that would accurately describe the variable as used in the instrument.</returns>
		protected Type GetDataTypeFromDdiVar(XPathNavigator variableNode) {
			if (variableNode==null) throw new ArgumentNullException("variableNode");
			Type result;
			if (VariableTypeCache.TryGetValue(variableNode,out result)) {
				return result;	//Avoid slow linear searches and use pre-computed data type
			}
			XPathNavigator nType=variableNode.SelectSingleNode("ddi:varFormat/@type",NamespaceManager);
			XPathNavigator nFormatName=variableNode.SelectSingleNode("ddi:varFormat/@formatname",NamespaceManager);
			if (nType==null) {
				Trace.WriteLine("WARNING: varFormat/@type not specified for variable "+variableNode.GetAttribute("name",string.Empty)+".  Assuming type \"character\".");
			}
			string type=nType != null ? nType.Value : "character";
			string formatString=nFormatName != null ? nFormatName.Value : "";
			// Mapping: "character" gives string. "numeric" whose formatname contains "date" gives
			// DateTime. Other numeric vars give float when intrvl is "contin" and int otherwise. A
			// missing type is treated as "character", and any other type throws.
			switch(type) {
				case "character":
					result=typeof(string);
					break;
				case "numeric":
					if (formatString.IndexOf("date") >= 0) {
						result=typeof(DateTime);
					} else {
						if (variableNode.GetAttribute("intrvl",string.Empty)=="contin") {
							result=typeof(float);
						} else {
							result=typeof(int);
						}
					}
					break;
				default:
					//Any other type is not yet supported by the system
					throw new NotSupportedException("The variable data type "+type+" is not yet supported.");
			}
			// The type is cached per navigator, and the cache is cleared only when XmlString is
			// assigned.
			VariableTypeCache[variableNode]=result;
			return result;
		}

		/// <summary>Constructs the data column for use with a DataTable based on the DDI variable description.</summary>
		/// <param name="dataColumn">The data column to construct.</param>
		/// <param name="variableNode">The variable node.</param>
		protected void SetDataTypeFromDdiVar(DataColumn dataColumn, XPathNavigator variableNode) {
			if (dataColumn==null) throw new ArgumentNullException("dataColumn");
			if (variableNode==null) throw new ArgumentNullException("variableNode");
			dataColumn.DataType=GetDataTypeFromDdiVar(variableNode);
			if (dataColumn.DataType == typeof(string)) {
				XPathNavigator nWidth=SelectSingleNode("ddi:location/@width",variableNode);
				// A missing width gives 255. A DataRow rejects longer strings, which is why
				// PrepareDataValue cuts strings to the width.
				dataColumn.MaxLength=nWidth != null ? Convert.ToInt32(nWidth.Value) : 255; //for a text field, use a value of 255 for the default.
			}
		}

		/// <summary>Determines whether the specified <see cref="object"/> is equal to this instance.</summary>
		/// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj) {
			Ddi other=obj as Ddi;
			if(other == null) return false;
			// Id 0 marks an instance without a stored identity. Such instances equal only
			// themselves, since Ddi defines no == operator and this is reference comparison.
			if (this.Id==0 && other.Id==0) {	//save the expensive serialization operation if better options are available
				return this == other;	//consider only objects that have exactly the same instance (in memory) equal to eachother.
			} else {
				return this.Id==other.Id;	//Use non-transient Id's whenever possible
			}
		}

		/// <summary>Returns a hash code for this instance.</summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode() {
			if (this.Id==0) {
				return base.GetHashCode();
			}
			// Example: "NAssess.Evaluating.Ddi#42". DeclaringType is Ddi even for subclasses,
			// which matches Equals accepting any Ddi. String hashes can vary between processes, so
			// these values must not be persisted.
			string hashString=MethodBase.GetCurrentMethod().DeclaringType.FullName+"#"+this.Id;
			return hashString.GetHashCode();
		}
	}
}
