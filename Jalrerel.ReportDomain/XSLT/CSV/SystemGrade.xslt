<?xml version="1.0" encoding="utf-8"?>
<!-- System grades as CSV: one row a grade of a system. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/Report">
    <xsl:text>"System","Grade","Score","Lowest Component","Lowest Component Grade"&#10;</xsl:text>
    <xsl:for-each select="SystemGrades/SystemGradeCalculation">
      <xsl:text>"</xsl:text><xsl:value-of select="BaselineName"/>","<xsl:value-of select="GradeName"/><xsl:text>",</xsl:text>
      <xsl:value-of select="SystemGrade"/>,<xsl:value-of select="ComponentWithLowestGrade"/>,<xsl:value-of select="LowestComponentGrade"/>
      <xsl:text>&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
