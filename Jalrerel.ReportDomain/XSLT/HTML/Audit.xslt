<?xml version="1.0" encoding="utf-8"?>
<!-- Audit page of one system: the results of its audit tests and their sub-tests. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/Report">
    <html>
      <head><title>Audit - <xsl:value-of select="Baselines/Baseline/Name"/></title></head>
      <body>
        <img src="Logo.png" alt="Cylerio Benchmarks"/>
        <xsl:for-each select="Baselines/Baseline">
          <h1>Audit - <xsl:value-of select="Name"/></h1>
          <table border="1">
            <tr><th>Test</th><th>Score</th><th>Maximum</th><th>Result</th></tr>
            <xsl:for-each select="AuditResults/AuditTestResult">
              <tr>
                <td>
                  <xsl:if test="IsRoot='true'"><b><xsl:value-of select="Title"/></b></xsl:if>
                  <xsl:if test="IsRoot!='true'"><xsl:value-of select="Title"/></xsl:if>
                </td>
                <td><xsl:value-of select="Score"/></td>
                <td><xsl:value-of select="MaxScore"/></td>
                <td>
                  <xsl:if test="Succeeded='true'"><xsl:value-of select="ResultDetails"/></xsl:if>
                  <xsl:if test="Succeeded!='true'">Error: <xsl:value-of select="ErrorMessage"/></xsl:if>
                </td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
