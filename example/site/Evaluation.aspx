<%@ Page Language="C#" %>
<%@ Import Namespace="NAssess.Evaluating" %>
<script runat="server">
	protected void Page_Init(object sender, EventArgs e) {
		Area.Manager = new Manager();
	}

	protected void Page_Load(object sender, EventArgs e) {
		if (Request.QueryString["pdf"] != null) {
			Questionnaire questionnaire = Sample.Questionnaire;
			questionnaire.PdfEngine = new NAssess.Engines.Questionnaire.PluggablePdf(new Fop());
			NerdBank.Tools.WebUtilities.StreamToBrowser(questionnaire.ToPdf(), "application/pdf", "questionnaire.pdf");
		}
		if (!IsPostBack) {
			Evaluation evaluation = Sample.Questionnaire.StartEvaluation();
			Area.Manager.SaveEvaluation(evaluation);
			Area.Evaluation = evaluation;
		}
	}

	// The area has saved the answers before these run (AutoSave); on a refused answer the page stays.
	protected void Previous_Click(object sender, EventArgs e) {
		if (!Area.IsInErrorState && Area.PageNumber > 1) Area.PageNumber--;
	}

	protected void Next_Click(object sender, EventArgs e) {
		if (!Area.IsInErrorState && Area.PageNumber < Area.Evaluation.PagesCount) Area.PageNumber++;
	}

	protected void Finish_Click(object sender, EventArgs e) {
		if (Area.IsInErrorState) return;
		Area.Evaluation.IsCompleted = true;
		Area.Manager.SaveEvaluation(Area.Evaluation);
		Questions.Visible = false;
		Done.Visible = true;
	}

	protected void Page_PreRender(object sender, EventArgs e) {
		Heading.Text = string.Format("Page {0} of {1}: {2}", Area.PageNumber, Area.Evaluation.PagesCount,
			Area.GetPageHeadings()[Area.PageNumber - 1]);
		Previous.Enabled = Area.PageNumber > 1;
		Next.Enabled = Area.PageNumber < Area.Evaluation.PagesCount;
	}
</script>
<html>
<head><meta charset="utf-8" /><title>NAssess example: questionnaire</title></head>
<body>
<p><a href="Default.aspx">Home</a> · <a href="Evaluation.aspx?pdf=1">This questionnaire as PDF</a></p>
<form runat="server">
	<asp:PlaceHolder ID="Questions" runat="server">
		<h2><asp:Literal ID="Heading" runat="server" /></h2>
		<nassess:EvaluationArea ID="Area" runat="server" WebDirectUrl="~/NAssess.axd" />
		<p>
			<asp:Button ID="Previous" runat="server" Text="Previous page" OnClick="Previous_Click" CausesValidation="false" />
			<asp:Button ID="Next" runat="server" Text="Next page" OnClick="Next_Click" />
			<asp:Button ID="Finish" runat="server" Text="Finish" OnClick="Finish_Click" />
		</p>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="Done" runat="server" Visible="false">
		<p>Thank you: your answers are saved. <a href="Report.aspx">See the report</a>.</p>
	</asp:PlaceHolder>
</form>
</body>
</html>
