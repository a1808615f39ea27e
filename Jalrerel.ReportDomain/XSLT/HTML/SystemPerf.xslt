<?xml version="1.0" encoding="utf-8"?>
<!-- System Performance page of one system: every result of every test group, and its grades. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/Report">
    <html>
      <head><title>System Performance - <xsl:value-of select="Baselines/Baseline/Name"/></title></head>
      <body>
        <img src="Logo.png" alt="Cylerio Benchmarks"/>
        <xsl:for-each select="Baselines/Baseline">
          <h1>System Performance - <xsl:value-of select="Name"/></h1>
          <xsl:for-each select="Results/CompositeResult">
            <h2><xsl:value-of select="Header"/></h2>
            <table border="1">
              <tr><th>Test</th><th>Result</th><th>Unit</th></tr>
              <xsl:for-each select="Results/Result">
                <tr>
                  <td>
                    <xsl:if test="IsRoot='true'"><b><xsl:value-of select="Header"/></b></xsl:if>
                    <xsl:if test="IsRoot!='true'"><xsl:value-of select="Header"/></xsl:if>
                  </td>
                  <td><xsl:value-of select="format-number(Value, '0.###')"/></td>
                  <td><xsl:value-of select="Unit"/></td>
                </tr>
              </xsl:for-each>
            </table>
          </xsl:for-each>
        </xsl:for-each>
        <h2>System Grades</h2>
        <table border="1">
          <tr><th>Grade</th><th>Score</th><th>Description</th></tr>
          <xsl:for-each select="SystemGrades/SystemGradeCalculation">
            <tr>
              <td><xsl:value-of select="GradeName"/></td>
              <td><xsl:value-of select="format-number(SystemGrade, '0.0')"/></td>
              <td><xsl:value-of select="GradeDescription"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
