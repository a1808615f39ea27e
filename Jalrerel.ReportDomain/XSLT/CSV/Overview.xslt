<?xml version="1.0" encoding="utf-8"?>
<!-- Overview as CSV: one row a system, one column a benchmark result of the first system. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/Report">
    <xsl:variable name="columns" select="Baselines/Baseline[1]/Results/CompositeResult"/>
    <xsl:text>"System"</xsl:text>
    <xsl:for-each select="$columns">
      <xsl:text>,"</xsl:text><xsl:value-of select="Header"/> (<xsl:value-of select="Results/Result[IsRoot='true']/Unit"/>)<xsl:text>"</xsl:text>
    </xsl:for-each>
    <xsl:text>&#10;</xsl:text>
    <xsl:for-each select="Baselines/Baseline">
      <xsl:variable name="system" select="."/>
      <xsl:text>"</xsl:text><xsl:value-of select="Name"/><xsl:text>"</xsl:text>
      <xsl:for-each select="$columns">
        <xsl:variable name="id" select="ID"/>
        <xsl:text>,</xsl:text><xsl:value-of select="$system/Results/CompositeResult[ID=$id]/Results/Result[IsRoot='true']/Value"/>
      </xsl:for-each>
      <xsl:text>&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
