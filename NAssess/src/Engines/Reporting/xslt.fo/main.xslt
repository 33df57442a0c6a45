<?xml version="1.0" encoding="utf-8"?>
<!-- A whole report template as XSL-FO, for NAssess.Engines.Reporting.StandardFO: a title, then
     each page of the template on a new sheet, its XHTML as FO blocks. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format"
	xmlns:nassess="http://nassess.privodex.edu/report" xmlns:xhtml="http://www.w3.org/1999/xhtml"
	xmlns:ddi="http://www.icpsr.umich.edu/DDI" exclude-result-prefixes="nassess xhtml ddi">
	<xsl:include href="/Engines/Reporting/xslt/common.xslt"/>
	<xsl:param name="ReportTitle"/>
	<xsl:param name="ReportSubTitle"/>
	<xsl:param name="TodaysDate"/>
	<xsl:param name="SealUrl"/>

	<xsl:template match="/">
		<fo:root font-family="Helvetica" font-size="11pt">
			<fo:layout-master-set>
				<fo:simple-page-master master-name="sheet" page-height="11in" page-width="8.5in" margin="0.75in">
					<fo:region-body margin-bottom="0.5in"/>
					<fo:region-after extent="0.3in"/>
				</fo:simple-page-master>
			</fo:layout-master-set>
			<fo:page-sequence master-reference="sheet">
				<fo:static-content flow-name="xsl-region-after">
					<fo:block text-align="center" font-size="9pt"><xsl:value-of select="$ReportTitle"/> &#8211; <fo:page-number/></fo:block>
				</fo:static-content>
				<fo:flow flow-name="xsl-region-body">
					<xsl:if test="$SealUrl">
						<fo:block><fo:external-graphic src="url('{$SealUrl}')"/></fo:block>
					</xsl:if>
					<fo:block font-size="20pt" font-weight="bold"><xsl:value-of select="$ReportTitle"/></fo:block>
					<xsl:if test="$ReportSubTitle">
						<fo:block font-size="14pt"><xsl:value-of select="$ReportSubTitle"/></fo:block>
					</xsl:if>
					<fo:block space-after="12pt"><xsl:value-of select="$TodaysDate"/></fo:block>
					<xsl:apply-templates select="nassess:report/nassess:page"/>
				</fo:flow>
			</fo:page-sequence>
		</fo:root>
	</xsl:template>

	<xsl:template match="nassess:page">
		<fo:block id="page{position()}">
			<xsl:if test="position() > 1">
				<xsl:attribute name="break-before">page</xsl:attribute>
			</xsl:if>
			<fo:block font-size="16pt" font-weight="bold" space-after="8pt" keep-with-next="always"><xsl:value-of select="@title"/></fo:block>
			<xsl:apply-templates/>
		</fo:block>
	</xsl:template>

	<!-- Any other element: its content. -->
	<xsl:template match="*">
		<xsl:param name="p" select="1"/>
		<xsl:apply-templates>
			<xsl:with-param name="p" select="$p"/>
		</xsl:apply-templates>
	</xsl:template>

	<xsl:template match="xhtml:p | xhtml:div | xhtml:h1 | xhtml:h2 | xhtml:h3 | xhtml:h4 | xhtml:br">
		<xsl:param name="p" select="1"/>
		<fo:block space-after="6pt">
			<xsl:if test="starts-with(local-name(), 'h')">
				<xsl:attribute name="font-weight">bold</xsl:attribute>
				<xsl:attribute name="font-size"><xsl:value-of select="16 - substring(local-name(), 2)"/>pt</xsl:attribute>
				<xsl:attribute name="keep-with-next">always</xsl:attribute>
			</xsl:if>
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</fo:block>
	</xsl:template>

	<xsl:template match="xhtml:b | xhtml:strong | xhtml:i | xhtml:em | xhtml:span">
		<xsl:param name="p" select="1"/>
		<fo:inline>
			<xsl:if test="self::xhtml:b or self::xhtml:strong">
				<xsl:attribute name="font-weight">bold</xsl:attribute>
			</xsl:if>
			<xsl:if test="self::xhtml:i or self::xhtml:em">
				<xsl:attribute name="font-style">italic</xsl:attribute>
			</xsl:if>
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</fo:inline>
	</xsl:template>

	<xsl:template match="xhtml:ul | xhtml:ol">
		<xsl:param name="p" select="1"/>
		<fo:list-block provisional-distance-between-starts="1.5em" space-after="6pt">
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</fo:list-block>
	</xsl:template>

	<xsl:template match="xhtml:li">
		<xsl:param name="p" select="1"/>
		<fo:list-item>
			<fo:list-item-label end-indent="label-end()">
				<fo:block>
					<xsl:choose>
						<xsl:when test="parent::xhtml:ol"><xsl:value-of select="count(preceding-sibling::xhtml:li) + 1"/>.</xsl:when>
						<xsl:otherwise>&#8226;</xsl:otherwise>
					</xsl:choose>
				</fo:block>
			</fo:list-item-label>
			<fo:list-item-body start-indent="body-start()">
				<fo:block>
					<xsl:apply-templates>
						<xsl:with-param name="p" select="$p"/>
					</xsl:apply-templates>
				</fo:block>
			</fo:list-item-body>
		</fo:list-item>
	</xsl:template>

	<xsl:template match="xhtml:table">
		<xsl:param name="p" select="1"/>
		<fo:table table-layout="fixed" width="100%" space-after="6pt">
			<fo:table-body>
				<xsl:apply-templates>
					<xsl:with-param name="p" select="$p"/>
				</xsl:apply-templates>
			</fo:table-body>
		</fo:table>
	</xsl:template>

	<xsl:template match="xhtml:tr">
		<xsl:param name="p" select="1"/>
		<fo:table-row>
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</fo:table-row>
	</xsl:template>

	<xsl:template match="xhtml:td | xhtml:th">
		<xsl:param name="p" select="1"/>
		<fo:table-cell padding="2pt" border="0.5pt solid gray">
			<fo:block>
				<xsl:if test="self::xhtml:th">
					<xsl:attribute name="font-weight">bold</xsl:attribute>
				</xsl:if>
				<xsl:apply-templates>
					<xsl:with-param name="p" select="$p"/>
				</xsl:apply-templates>
			</fo:block>
		</fo:table-cell>
	</xsl:template>

	<xsl:template match="xhtml:a[@href]">
		<xsl:param name="p" select="1"/>
		<fo:basic-link external-destination="url('{@href}')" color="blue">
			<xsl:apply-templates>
				<xsl:with-param name="p" select="$p"/>
			</xsl:apply-templates>
		</fo:basic-link>
	</xsl:template>

	<xsl:template match="xhtml:img">
		<xsl:call-template name="image">
			<xsl:with-param name="src" select="@src"/>
		</xsl:call-template>
	</xsl:template>

	<!-- A link to a page of this report; one to another assessment's report is its text only. -->
	<xsl:template match="nassess:link">
		<xsl:param name="p" select="1"/>
		<xsl:variable name="number" select="sum(@page) + not(@page)"/>
		<xsl:choose>
			<xsl:when test="not(@assessment) and $number &lt;= count(/nassess:report/nassess:page)">
				<fo:basic-link internal-destination="page{$number}" color="blue">
					<xsl:apply-templates>
						<xsl:with-param name="p" select="$p"/>
					</xsl:apply-templates>
				</fo:basic-link>
			</xsl:when>
			<xsl:otherwise>
				<xsl:apply-templates>
					<xsl:with-param name="p" select="$p"/>
				</xsl:apply-templates>
			</xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- StandardFO gives no cutoffs: read from the codebook as ReportingTools.GetScaleCutoffs does,
	     those for the participant's gender before those for any. -->
	<xsl:template name="cutoffs">
		<xsl:param name="p"/>
		<xsl:param name="id"/>
		<xsl:variable name="gender" select="string($participants[position() = $p]/@Gender)"/>
		<xsl:variable name="concepts" select="$codebook/ddi:dataDscr/ddi:varGrp[@ID = $id]/ddi:concept"/>
		<xsl:variable name="red" select="$concepts[@vocab = concat($gender, 'R')]"/>
		<xsl:variable name="green" select="$concepts[@vocab = concat($gender, 'G')]"/>
		<xsl:for-each select="($red | $concepts[@vocab = 'R'][not($red)])[1]">r<xsl:value-of select="."/></xsl:for-each>
		<xsl:for-each select="($green | $concepts[@vocab = 'G'][not($green)])[1]">g<xsl:value-of select="."/></xsl:for-each>
	</xsl:template>

	<xsl:template name="image">
		<xsl:param name="src"/>
		<fo:block space-after="6pt">
			<fo:external-graphic src="url('{$src}')" content-width="scale-down-to-fit" width="100%"/>
		</fo:block>
	</xsl:template>

	<xsl:template name="check">
		<xsl:if test="$checkImageURL">
			<fo:external-graphic src="url('{$checkImageURL}')" content-height="0.8em"/>
			<xsl:text> </xsl:text>
		</xsl:if>
	</xsl:template>
</xsl:stylesheet>
