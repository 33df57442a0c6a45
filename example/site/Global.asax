<%@ Application Language="C#" %>
<%@ Import Namespace="MyNHibernateContrib" %>
<script runat="server">
	// DbMgr holds one NHibernate session for the whole program: the pages take turns with it, and
	// each request ends it. (NAssess.axd, which fop calls back while a page makes a PDF, needs no turn.)
	static readonly System.Threading.SemaphoreSlim turn = new System.Threading.SemaphoreSlim(1);

	protected void Application_Start(object sender, EventArgs e) {
		new NHibernate.Tool.hbm2ddl.SchemaUpdate(DbMgr.Configuration).Execute(false, true);
	}

	protected void Application_BeginRequest(object sender, EventArgs e) {
		if (!Request.Path.EndsWith(".aspx")) return;
		turn.Wait();
		Context.Items[turn] = turn;
	}

	protected void Application_EndRequest(object sender, EventArgs e) {
		if (Context.Items[turn] == null) return;
		try { DbMgr.EndSession(); } finally { turn.Release(); }
	}
</script>
