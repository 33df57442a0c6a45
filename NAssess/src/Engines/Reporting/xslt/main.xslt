<?xml version="1.0" encoding="utf-8"?>
<!-- One page of a report template as XHTML (a div), for NAssess.Engines.Reporting.StandardHtml. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.w3.org/1999/xhtml"
	xmlns:nassess="http://nassess.privodex.edu/report"
	xmlns:std="http://nassess.privodex.edu/rendering/report/standardextensions"
	exclude-result-prefixes="nassess std">
	<xsl:include href="/Engines/Reporting/xslt/common.xslt"/>
	<!-- The one-based page to render. -->
	<xsl:param name="page" select="1"/>
	<xsl:param name="assessmentName"/>
	<!-- URL templates for XsltStdExtensions.GetLinkToReport: this report's, and the other
	     assessments' (url elements, an assessment attribute naming each). -->
	<xsl:param name="linkWithinReportUrl"/>
	<xsl:param name="externalReportUrls" select="/.."/>
	<!-- A cutoffs element of ReportingTools.GetScaleCutoffs for each participant. -->
	<xsl:param name="cutoffs" select="/.."/>

	<xsl:template match="/">
		<xsl:apply-templates select="nassess:report/nassess:page[position() = $page]"/>
	</xsl:template>

	<xsl:template match="nassess:page">
		<div class="report">
			<h1><xsl:value-of select="@title"/></h1>
			<xsl:apply-templates/>
		</div>
	</xsl:template>

	<!-- XHTML, copied without the template's namespace declarations. -->
	<xsl:template match="*">
		<xsl:param name="p" select="1"/>
		<xsl:element name="{local-name()}" namespace="{namespace-uri()}">
			<xsl:copy-of select="@*"/>
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</xsl:element>
	</xsl:template>

	<xsl:template match="nassess:link">
		<xsl:param name="p" select="1"/>
		<xsl:variable name="number" select="sum(@page) + not(@page)"/>
		<xsl:variable name="anchor" select="string(@anchor)"/>
		<xsl:variable name="url">
			<xsl:choose>
				<xsl:when test="not(@assessment) or @assessment = $assessmentName">
					<xsl:if test="$linkWithinReportUrl">
						<xsl:value-of select="std:GetLinkToReport($linkWithinReportUrl, $assessmentName, $number, $anchor)"/>
					</xsl:if>
				</xsl:when>
				<xsl:otherwise>
					<xsl:for-each select="$externalReportUrls[@assessment = current()/@assessment]">
						<xsl:value-of select="std:GetLinkToReport(string(.), string(@assessment), $number, $anchor)"/>
					</xsl:for-each>
				</xsl:otherwise>
			</xsl:choose>
		</xsl:variable>
		<xsl:choose>
			<xsl:when test="string($url)">
				<a href="{$url}">
					<xsl:apply-templates>
						<xsl:with-param name="p" select="$p"/>
					</xsl:apply-templates>
				</a>
			</xsl:when>
			<xsl:otherwise>
				<xsl:apply-templates>
					<xsl:with-param name="p" select="$p"/>
				</xsl:apply-templates>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- BarGraph's "r(red cutoff)g(green cutoff)" of participant $p for scale $id. -->
	<xsl:template name="cutoffs">
		<xsl:param name="p"/>
		<xsl:param name="id"/>
		<xsl:for-each select="$cutoffs[position() = $p]/red/@*[name() = $id]">r<xsl:value-of select="."/></xsl:for-each>
		<xsl:for-each select="$cutoffs[position() = $p]/green/@*[name() = $id]">g<xsl:value-of select="."/></xsl:for-each>
	</xsl:template>

	<xsl:template name="image">
		<xsl:param name="src"/>
		<xsl:param name="alt"/>
		<img src="{$src}" alt="{$alt}"/>
	</xsl:template>

	<xsl:template name="check">
		<xsl:if test="$checkImageURL">
			<img src="{$checkImageURL}" alt=""/>
			<xsl:text> </xsl:text>
		</xsl:if>
	</xsl:template>
</xsl:stylesheet>
