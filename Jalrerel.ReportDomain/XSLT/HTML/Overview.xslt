<?xml version="1.0" encoding="utf-8"?>
<!-- Overview page: every system of the report with its benchmark results and system grades, and
     the graphs that the ReportUI plug-in saves beside it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/Report">
    <xsl:variable name="columns" select="Baselines/Baseline[1]/Results/CompositeResult"/>
    <html>
      <head><title>Overview</title></head>
      <body>
        <img src="Logo.png" alt="Cylerio Benchmarks"/>
        <h1>Overview</h1>
        <table border="1">
          <tr>
            <th>System</th>
            <xsl:for-each select="$columns">
              <th><xsl:value-of select="Header"/> (<xsl:value-of select="Results/Result[IsRoot='true']/Unit"/>)</th>
            </xsl:for-each>
          </tr>
          <xsl:for-each select="Baselines/Baseline">
            <xsl:variable name="system" select="."/>
            <tr>
              <td><xsl:value-of select="Name"/></td>
              <xsl:for-each select="$columns">
                <xsl:variable name="id" select="ID"/>
                <td><xsl:value-of select="$system/Results/CompositeResult[ID=$id]/Results/Result[IsRoot='true']/Value"/></td>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
        </table>
        <h2>System Grades</h2>
        <table border="1">
          <tr><th>System</th><th>Grade</th><th>Score</th><th>Description</th></tr>
          <xsl:for-each select="SystemGrades/SystemGradeCalculation">
            <tr>
              <td><xsl:value-of select="BaselineName"/></td>
              <td><xsl:value-of select="GradeName"/></td>
              <td><xsl:value-of select="format-number(SystemGrade, '0.0')"/></td>
              <td><xsl:value-of select="GradeDescription"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <h2>Graphs</h2>
        <xsl:for-each select="$columns[ID &lt; 10]">
          <img src="Result{ID}.png" alt="{Header}"/>
        </xsl:for-each>
        <xsl:for-each select="SystemGrades/SystemGradeCalculation[BaselineGUID = /Report/Baselines/Baseline[1]/GUID]">
          <img src="Grade{position()}.png" alt="{GradeName}"/>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
