<%@ Page Language="C#" %>
<%@ Import Namespace="NAssess.Evaluating" %>
<%@ Import Namespace="NAssess.Reporting" %>
<%@ Import Namespace="NAssess.Web" %>
<script runat="server">
	protected void Page_Init(object sender, EventArgs e) {
		Area.Manager = new Manager();
	}

	protected void Page_Load(object sender, EventArgs e) {
		foreach (LinkedReportUrl link in Area.LinkedReportUrls) // the control wants it absolute
			link.UrlTemplate = new Uri(Request.Url, link.UrlTemplate).ToString();
		if (!IsPostBack) { // later requests get the report back from the area's view state
			Report report = Sample.Assessment.ProduceReport();
			foreach (Evaluation evaluation in Area.Manager.GetDataSetEvaluations(report.Questionnaire.Id)) {
				if (!evaluation.IsCompleted) continue;
				if (report.Participants.Count == report.Assessment.MaxParticipants) break; // more are refused
				object name = evaluation.Responses["Name"];
				report.Participants.Add(name != null ? name.ToString() : "Participant " + evaluation.Id,
					MetaData.Demographics.GenderType.Unspecified).Evaluations.Attach(evaluation);
			}
			Area.Report = report;
			int page; // the report's own links ask for a page: {1} in the LinkedReportUrl
			if (int.TryParse(Request.QueryString["page"], out page) && page >= 1 && page <= report.HtmlPageCount) Area.PageNumber = page;
		}
	}

	protected void Previous_Click(object sender, EventArgs e) { Area.PageNumber--; }
	protected void Next_Click(object sender, EventArgs e) { Area.PageNumber++; }
	protected void Pdf_Click(object sender, EventArgs e) { Area.SendPdf(); }

	protected void Area_RenderFO(object sender, ReportArea.RenderFOEventArgs e) {
		Fop.Render(e.FOStream, e.PdfStream);
	}

	protected void Page_PreRender(object sender, EventArgs e) {
		Heading.Text = string.Format("Page {0} of {1}, {2} participant(s)",
			Area.PageNumber, Area.Report.HtmlPageCount, Area.Report.Participants.Count);
		Previous.Enabled = Area.PageNumber > 1;
		Next.Enabled = Area.PageNumber < Area.Report.HtmlPageCount;
	}
</script>
<html>
<head><meta charset="utf-8" /><title>NAssess example: report</title></head>
<body>
<p><a href="Default.aspx">Home</a> · <a href="Evaluation.aspx">Answer the questionnaire</a></p>
<form runat="server">
	<h2><asp:Literal ID="Heading" runat="server" /></h2>
	<nassess:ReportArea ID="Area" runat="server" WebDirectUrl="~/NAssess.axd" OnRenderFO="Area_RenderFO">
		<nassess:LinkedReportUrl AssessmentName="Happiness" UrlTemplate="Report.aspx?page={1}" />
	</nassess:ReportArea>
	<p>
		<asp:Button ID="Previous" runat="server" Text="Previous page" OnClick="Previous_Click" />
		<asp:Button ID="Next" runat="server" Text="Next page" OnClick="Next_Click" />
		<asp:Button ID="Pdf" runat="server" Text="Report as PDF" OnClick="Pdf_Click" />
	</p>
</form>
</body>
</html>
