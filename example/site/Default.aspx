<%@ Page Language="C#" %>
<html>
<head><meta charset="utf-8" /><title>NAssess example</title></head>
<body>
<h1>NAssess example</h1>
<ul>
	<li><a href="Evaluation.aspx">Answer the questionnaire</a> (each visit starts a new evaluation)</li>
	<li><a href="Report.aspx">The report</a>: each finished evaluation is a participant</li>
</ul>
</body>
</html>
