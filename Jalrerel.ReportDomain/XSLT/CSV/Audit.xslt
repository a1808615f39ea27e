<?xml version="1.0" encoding="utf-8"?>
<!-- Audit results as CSV: one row a test or sub-test. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/Report">
    <xsl:text>"System","Test","Parent","Succeeded","Score","Maximum","Result"&#10;</xsl:text>
    <xsl:for-each select="Baselines/Baseline">
      <xsl:variable name="system" select="Name"/>
      <xsl:for-each select="AuditResults/AuditTestResult">
        <xsl:text>"</xsl:text><xsl:value-of select="$system"/>","<xsl:value-of select="Title"/>","<xsl:value-of select="ParentKey"/><xsl:text>",</xsl:text>
        <xsl:value-of select="Succeeded"/>,<xsl:value-of select="Score"/>,<xsl:value-of select="MaxScore"/><xsl:text>,"</xsl:text>
        <xsl:if test="Succeeded='true'"><xsl:value-of select="ResultDetails"/></xsl:if>
        <xsl:if test="Succeeded!='true'"><xsl:value-of select="ErrorMessage"/></xsl:if>
        <xsl:text>"&#10;</xsl:text>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
