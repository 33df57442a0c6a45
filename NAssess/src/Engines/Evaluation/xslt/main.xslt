<?xml version="1.0" encoding="utf-8"?>
<!-- One page (a section) of a questionnaire as the fields of an HTML form, from a DDI codebook
     and the current responses. Each field is named after its variable; the hidden VarNamesHint
     field lists them. Answer categories are radio buttons (a grid's questions share a table of
     them), other variables are text boxes; the current answers are filled in. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns="http://www.w3.org/1999/xhtml" xmlns:ddi="http://www.icpsr.umich.edu/DDI"
	xmlns:html="http://nassess.privodex.edu/rendering/html" exclude-result-prefixes="ddi html">
	<xsl:output method="xml" omit-xml-declaration="yes"/>

	<xsl:param name="section"/>
	<xsl:param name="varNames"/>
	<xsl:param name="responses" select="/.."/>
	<xsl:param name="groupOptionsOnLeft" select="true()"/>
	<xsl:param name="groupOptionFrequency" select="4"/>
	<xsl:param name="includeClientValidation" select="true()"/>

	<xsl:key name="id" match="ddi:var | ddi:varGrp" use="@ID"/>

	<xsl:template match="/">
		<div class="evaluation">
			<xsl:if test="$includeClientValidation">
				<xsl:copy-of select="html:IncludeClientJavaScript('/Engines/Evaluation/xslt/validation.js', '')"/>
			</xsl:if>
			<input type="hidden" name="VarNamesHint" value="{$varNames}"/>
			<xsl:for-each select="key('id', $section)">
				<h2><xsl:value-of select="ddi:labl"/></h2>
				<xsl:call-template name="each">
					<xsl:with-param name="ids" select="@varGrp"/>
				</xsl:call-template>
			</xsl:for-each>
		</div>
	</xsl:template>

	<!-- Applies templates to the variables or groups that a list of IDs names, in its order. -->
	<xsl:template name="each">
		<xsl:param name="ids"/>
		<xsl:param name="grid" select="false()"/>
		<xsl:param name="n" select="1"/>
		<xsl:variable name="list" select="normalize-space($ids)"/>
		<xsl:if test="$list">
			<xsl:apply-templates select="key('id', substring-before(concat($list, ' '), ' '))">
				<xsl:with-param name="grid" select="$grid"/>
				<xsl:with-param name="n" select="$n"/>
			</xsl:apply-templates>
			<xsl:call-template name="each">
				<xsl:with-param name="ids" select="substring-after($list, ' ')"/>
				<xsl:with-param name="grid" select="$grid"/>
				<xsl:with-param name="n" select="$n + 1"/>
			</xsl:call-template>
		</xsl:if>
	</xsl:template>

	<xsl:template match="ddi:varGrp[@type = 'grid']">
		<table class="grid">
			<xsl:if test="ddi:labl"><caption><xsl:value-of select="ddi:labl"/></caption></xsl:if>
			<xsl:call-template name="each">
				<xsl:with-param name="ids" select="@var"/>
				<xsl:with-param name="grid" select="true()"/>
			</xsl:call-template>
		</table>
	</xsl:template>

	<xsl:template match="ddi:varGrp">
		<div class="group">
			<xsl:if test="ddi:labl"><p class="group"><xsl:value-of select="ddi:labl"/></p></xsl:if>
			<xsl:call-template name="each">
				<xsl:with-param name="ids" select="@var"/>
			</xsl:call-template>
			<xsl:call-template name="each">
				<xsl:with-param name="ids" select="@varGrp"/>
			</xsl:call-template>
		</div>
	</xsl:template>

	<!-- A grid's question is a row of options, under the options' labels every few rows. -->
	<xsl:template match="ddi:var">
		<xsl:param name="grid"/>
		<xsl:param name="n"/>
		<xsl:variable name="answer" select="$responses/*/@*[name() = current()/@name]"/>
		<xsl:choose>
			<xsl:when test="$grid">
				<xsl:variable name="question"><td class="question"><xsl:value-of select="ddi:labl"/></td></xsl:variable>
				<xsl:if test="$n = 1 or ($n - 1) mod $groupOptionFrequency = 0">
					<tr class="options">
						<xsl:if test="not($groupOptionsOnLeft)"><th>&#160;</th></xsl:if>
						<xsl:for-each select="ddi:catgry"><th><xsl:value-of select="ddi:labl"/></th></xsl:for-each>
						<xsl:if test="$groupOptionsOnLeft"><th>&#160;</th></xsl:if>
					</tr>
				</xsl:if>
				<tr>
					<xsl:if test="not($groupOptionsOnLeft)"><xsl:copy-of select="$question"/></xsl:if>
					<xsl:for-each select="ddi:catgry">
						<td class="option"><xsl:call-template name="option"><xsl:with-param name="answer" select="$answer"/></xsl:call-template></td>
					</xsl:for-each>
					<xsl:if test="$groupOptionsOnLeft"><xsl:copy-of select="$question"/></xsl:if>
				</tr>
			</xsl:when>
			<xsl:when test="ddi:catgry">
				<div class="question">
					<p><xsl:value-of select="ddi:labl"/></p>
					<xsl:for-each select="ddi:catgry">
						<label><xsl:call-template name="option"><xsl:with-param name="answer" select="$answer"/></xsl:call-template><xsl:value-of select="concat(' ', ddi:labl)"/></label>
					</xsl:for-each>
				</div>
			</xsl:when>
			<xsl:otherwise>
				<div class="question">
					<label><xsl:value-of select="concat(ddi:labl, ' ')"/>
						<input type="text" name="{@name}" value="{$answer}" title="{ddi:labl}">
							<xsl:if test="ddi:location/@width">
								<xsl:attribute name="maxlength"><xsl:value-of select="ddi:location/@width"/></xsl:attribute>
							</xsl:if>
							<!-- for the client script: "min,max,minExclusive,maxExclusive" a range -->
							<xsl:if test="ddi:varFormat/@type = 'numeric'">
								<xsl:attribute name="data-ranges">
									<xsl:for-each select="ddi:valrng/ddi:range">
										<xsl:value-of select="concat(@min, ',', @max, ',', @minExclusive, ',', @maxExclusive, ' ')"/>
									</xsl:for-each>
								</xsl:attribute>
							</xsl:if>
						</input>
					</label>
				</div>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<xsl:template name="option">
		<xsl:param name="answer"/>
		<input type="radio" name="{../@name}" value="{normalize-space(ddi:catValu)}" title="{ddi:labl}">
			<xsl:if test="$answer = normalize-space(ddi:catValu)">
				<xsl:attribute name="checked">checked</xsl:attribute>
			</xsl:if>
		</input>
	</xsl:template>
</xsl:stylesheet>
