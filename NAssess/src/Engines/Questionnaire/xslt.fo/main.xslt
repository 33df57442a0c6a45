<?xml version="1.0" encoding="utf-8"?>
<!-- A printable questionnaire (XSL-FO) from a DDI codebook: the consent and introduction,
     each section on its own page with its questions, then the closing statement. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:fo="http://www.w3.org/1999/XSL/Format" xmlns:ddi="http://www.icpsr.umich.edu/DDI"
	xmlns:h="http://www.w3.org/1999/xhtml" xmlns:str="http://renvano.privodex.edu/exslt/strings"
	exclude-result-prefixes="ddi h str">
	<xsl:output method="xml" indent="no"/>

	<xsl:param name="consent"/>
	<xsl:param name="introduction"/>
	<xsl:param name="closingStatement"/>
	<xsl:param name="logoUrl"/>

	<xsl:variable name="varGrps" select="/ddi:codeBook/ddi:dataDscr/ddi:varGrp"/>
	<xsl:variable name="vars" select="/ddi:codeBook/ddi:dataDscr/ddi:var"/>

	<xsl:template match="/">
		<fo:root font-family="Helvetica" font-size="11pt">
			<fo:layout-master-set>
				<fo:simple-page-master master-name="page" page-width="210mm" page-height="297mm" margin="20mm">
					<fo:region-body/>
				</fo:simple-page-master>
			</fo:layout-master-set>
			<fo:page-sequence master-reference="page">
				<fo:flow flow-name="xsl-region-body">
					<xsl:if test="$logoUrl">
						<fo:block><fo:external-graphic src="url('{$logoUrl}')"/></fo:block>
					</xsl:if>
					<fo:block font-size="18pt" font-weight="bold" space-after="12pt">
						<xsl:value-of select="ddi:codeBook/ddi:stdyDscr/ddi:citation/ddi:titlStmt/ddi:titl"/>
					</fo:block>
					<xsl:apply-templates select="$consent/h:div | $introduction/h:div" mode="html"/>
					<xsl:for-each select="str:tokenize($varGrps[@type='display']/@varGrp)">
						<xsl:apply-templates select="$varGrps[@ID = current()]" mode="section"/>
					</xsl:for-each>
					<fo:block space-before="18pt"><xsl:apply-templates select="$closingStatement/h:div" mode="html"/></fo:block>
				</fo:flow>
			</fo:page-sequence>
		</fo:root>
	</xsl:template>

	<xsl:template match="ddi:varGrp" mode="section">
		<fo:block break-before="page" font-size="14pt" font-weight="bold" space-after="10pt">
			<xsl:value-of select="ddi:labl"/>
		</fo:block>
		<xsl:for-each select="str:tokenize(@varGrp)">
			<xsl:apply-templates select="$varGrps[@ID = current()]" mode="group"/>
		</xsl:for-each>
	</xsl:template>

	<!-- A group's label, its questions, then the groups within it. -->
	<xsl:template match="ddi:varGrp" mode="group">
		<xsl:if test="ddi:labl">
			<fo:block font-weight="bold" space-before="8pt"><xsl:value-of select="ddi:labl"/></fo:block>
		</xsl:if>
		<xsl:for-each select="str:tokenize(@var)">
			<xsl:apply-templates select="$vars[@ID = current()]"/>
		</xsl:for-each>
		<xsl:for-each select="str:tokenize(@varGrp)">
			<xsl:apply-templates select="$varGrps[@ID = current()]" mode="group"/>
		</xsl:for-each>
	</xsl:template>

	<xsl:template match="ddi:var">
		<fo:block space-before="8pt" keep-together.within-page="always">
			<fo:block><xsl:value-of select="ddi:labl"/></fo:block>
			<xsl:for-each select="ddi:catgry">
				<fo:inline padding-end="10pt" keep-together.within-line="always">
					<fo:inline border="0.8pt solid black">&#160;&#160;&#160;&#160;</fo:inline>
					<xsl:text> </xsl:text><xsl:value-of select="ddi:labl"/>
				</fo:inline>
				<xsl:text> </xsl:text>
			</xsl:for-each>
			<xsl:if test="not(ddi:catgry)">
				<fo:block border-bottom="0.8pt solid black" space-before="12pt">&#160;</fo:block>
			</xsl:if>
		</fo:block>
	</xsl:template>

	<!-- The consent, introduction and closing statement: XHTML fragments. -->
	<xsl:template match="h:div | h:p" mode="html">
		<fo:block space-after="6pt"><xsl:apply-templates mode="html"/></fo:block>
	</xsl:template>
	<xsl:template match="h:br" mode="html">
		<fo:block/>
	</xsl:template>
	<xsl:template match="h:b | h:strong" mode="html">
		<fo:inline font-weight="bold"><xsl:apply-templates mode="html"/></fo:inline>
	</xsl:template>
	<xsl:template match="h:i | h:em" mode="html">
		<fo:inline font-style="italic"><xsl:apply-templates mode="html"/></fo:inline>
	</xsl:template>
</xsl:stylesheet>
