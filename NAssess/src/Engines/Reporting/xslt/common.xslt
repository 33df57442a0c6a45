<?xml version="1.0" encoding="utf-8"?>
<!-- What the HTML and the FO report stylesheets share: the participants' data that the template's
     elements place (see /schema/Report.xsd) and the URLs of the graphs drawn from it. The
     including stylesheet writes an image (named template "image") and the mark before an
     answer ("check"), and gives a participant's cutoffs of a scale ("cutoffs"). Templates
     pass on $p, the current participant's position. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:nassess="http://nassess.privodex.edu/report" xmlns:ddi="http://www.icpsr.umich.edu/DDI"
	xmlns:ext="http://nassess.privodex.edu/report/extensions" xmlns:str="http://renvano.privodex.edu/exslt/strings"
	exclude-result-prefixes="nassess ddi ext str">
	<!-- The participant elements of ReportingTools.GetUserDataXml. -->
	<xsl:param name="participants" select="/.."/>
	<!-- The codebook's root element. -->
	<xsl:param name="codebook" select="/.."/>
	<!-- The graphs' WebDirect URLs, each ending in '&', given only where a WebDirect URL is set. -->
	<xsl:param name="graphURL"/>
	<xsl:param name="graphLegendURL"/>
	<xsl:param name="bullsEyeGraphURL"/>
	<xsl:param name="multibarURL"/>
	<xsl:param name="checkImageURL"/>

	<!-- Its content once for each participant, who is then the current one. -->
	<xsl:template match="nassess:eachParticipant">
		<xsl:variable name="content" select="node()"/>
		<xsl:for-each select="$participants">
			<xsl:apply-templates select="$content">
				<xsl:with-param name="p" select="position()"/>
			</xsl:apply-templates>
		</xsl:for-each>
	</xsl:template>

	<!-- A plug-in's element: what the plug-in that takes it gives (XHTML), rendered in turn. -->
	<xsl:template match="ext:*">
		<xsl:param name="p" select="1"/>
		<xsl:apply-templates select="ext:Parse(.)">
			<xsl:with-param name="p" select="$p"/>
		</xsl:apply-templates>
	</xsl:template>

	<!-- The participant that the element names, else the current one. -->
	<xsl:template match="nassess:name">
		<xsl:param name="p" select="1"/>
		<xsl:value-of select="$participants[position() = sum(current()/@participant) + $p * not(current()/@participant)]/@FriendlyName"/>
	</xsl:template>

	<xsl:template match="nassess:scale | nassess:answer">
		<xsl:param name="p" select="1"/>
		<xsl:variable name="evaluation" select="$participants[position() = sum(current()/@participant) + $p * not(current()/@participant)]
			/evaluation[position() = sum(current()/@evaluation) + not(current()/@evaluation)]"/>
		<xsl:variable name="scale" select="$evaluation/scales/@*[name() = current()/@id]"/>
		<xsl:variable name="answer" select="$evaluation/responses/@*[name() = current()/@var]"/>
		<xsl:variable name="category" select="$codebook/ddi:dataDscr/ddi:var[@name = current()/@var]/ddi:catgry[ddi:catValu = $answer]/ddi:labl"/>
		<xsl:choose>
			<xsl:when test="$scale"><xsl:value-of select="format-number($scale, '0.##')"/></xsl:when>
			<xsl:when test="$category"><xsl:call-template name="check"/><xsl:value-of select="$category"/></xsl:when>
			<xsl:when test="$answer"><xsl:value-of select="$answer"/></xsl:when>
			<xsl:otherwise>&#8211;</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template match="nassess:barGraph">
		<xsl:variable name="graph" select="."/>
		<xsl:if test="$graphURL">
			<xsl:for-each select="$codebook/ddi:dataDscr/ddi:varGrp[@type = 'analysis']
				[not($graph/@scales) or contains(concat(' ', normalize-space($graph/@scales), ' '), concat(' ', @ID, ' '))]">
				<xsl:variable name="id" select="@ID"/>
				<xsl:call-template name="image">
					<xsl:with-param name="alt" select="ddi:labl"/>
					<xsl:with-param name="src">
						<xsl:value-of select="concat($graphURL, 'title=', str:encodeUri(string(ddi:labl), true()))"/>
						<xsl:apply-templates select="$graph/@width | $graph/@height" mode="url"/>
						<xsl:for-each select="$participants">
							<xsl:value-of select="concat('&amp;scales=', evaluation[1]/scales/@*[name() = $id])"/>
							<xsl:call-template name="cutoffs">
								<xsl:with-param name="p" select="position()"/>
								<xsl:with-param name="id" select="$id"/>
							</xsl:call-template>
						</xsl:for-each>
					</xsl:with-param>
				</xsl:call-template>
			</xsl:for-each>
			<xsl:call-template name="image">
				<xsl:with-param name="src">
					<xsl:value-of select="concat($graphLegendURL, 'title=', str:encodeUri(string(@title), true()))"/>
					<xsl:for-each select="$participants">&amp;labels=<xsl:value-of select="str:encodeUri(string(@FriendlyName), true())"/></xsl:for-each>
				</xsl:with-param>
			</xsl:call-template>
		</xsl:if>
	</xsl:template>

	<xsl:template match="nassess:bullsEyeGraph">
		<xsl:variable name="graph" select="."/>
		<xsl:if test="$bullsEyeGraphURL">
			<xsl:call-template name="image">
				<xsl:with-param name="alt" select="@title"/>
				<xsl:with-param name="src">
					<xsl:value-of select="concat($bullsEyeGraphURL, 'title=', str:encodeUri(string(@title), true()))"/>
					<xsl:apply-templates select="@width | @height" mode="url"/>
					<xsl:for-each select="$codebook/ddi:dataDscr/ddi:varGrp[@type = 'analysis']
						[not($graph/@scales) or contains(concat(' ', normalize-space($graph/@scales), ' '), concat(' ', @ID, ' '))]">
						<xsl:variable name="id" select="@ID"/>
						<xsl:text>&amp;scales=</xsl:text>
						<xsl:for-each select="$participants">
							<xsl:if test="position() > 1">c</xsl:if>
							<xsl:for-each select="evaluation">
								<xsl:if test="position() > 1">-</xsl:if>
								<xsl:value-of select="scales/@*[name() = $id]"/>
								<xsl:if test="not(scales/@*[name() = $id])">NaN</xsl:if>
							</xsl:for-each>
						</xsl:for-each>
					</xsl:for-each>
				</xsl:with-param>
			</xsl:call-template>
		</xsl:if>
	</xsl:template>

	<xsl:template match="nassess:multiBar">
		<xsl:variable name="graph" select="."/>
		<xsl:variable name="scales" select="$codebook/ddi:dataDscr/ddi:varGrp[@type = 'analysis']
			[not($graph/@scales) or contains(concat(' ', normalize-space($graph/@scales), ' '), concat(' ', @ID, ' '))]"/>
		<xsl:if test="$multibarURL">
			<xsl:call-template name="image">
				<xsl:with-param name="alt" select="@title"/>
				<xsl:with-param name="src">
					<xsl:value-of select="concat($multibarURL, 'title=', str:encodeUri(string(@title), true()), '&amp;labels=')"/>
					<xsl:apply-templates select="@width | @height" mode="url"/>
					<xsl:for-each select="$scales">&amp;scales=<xsl:value-of select="str:encodeUri(string(ddi:labl), true())"/></xsl:for-each>
					<xsl:for-each select="$participants[position() &lt;= 2]">
						<xsl:variable name="n" select="position()"/>
						<xsl:variable name="values" select="evaluation[1]/scales/@*"/>
						<xsl:value-of select="concat('&amp;name', $n, '=', str:encodeUri(string(@FriendlyName), true()))"/>
						<xsl:for-each select="$scales">
							<xsl:value-of select="concat('&amp;data', $n, '=', $values[name() = current()/@ID])"/>
							<xsl:if test="not($values[name() = current()/@ID])">NaN</xsl:if>
						</xsl:for-each>
					</xsl:for-each>
				</xsl:with-param>
			</xsl:call-template>
		</xsl:if>
	</xsl:template>

	<xsl:template match="@*" mode="url">
		<xsl:value-of select="concat('&amp;', name(), '=', .)"/>
	</xsl:template>
</xsl:stylesheet>
