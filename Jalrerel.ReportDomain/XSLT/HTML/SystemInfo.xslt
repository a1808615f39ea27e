<?xml version="1.0" encoding="utf-8"?>
<!-- System Information page of one system: its information items by topic and category. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/Report">
    <html>
      <head><title>System Information - <xsl:value-of select="Baselines/Baseline/Name"/></title></head>
      <body>
        <img src="Logo.png" alt="Cylerio Benchmarks"/>
        <xsl:for-each select="Baselines/Baseline">
          <h1>System Information - <xsl:value-of select="Name"/></h1>
          <p><xsl:value-of select="Description"/></p>
          <table border="1">
            <tr><th>Topic</th><th>Category</th><th>Instance</th><th>Item</th><th>Value</th></tr>
            <xsl:for-each select="SystemInfo/SystemInfoItem">
              <xsl:sort select="Topic"/>
              <xsl:sort select="Category"/>
              <xsl:sort select="Instance" data-type="number"/>
              <xsl:sort select="Priority" data-type="number"/>
              <tr>
                <td><xsl:value-of select="Topic"/></td>
                <td><xsl:value-of select="Category"/></td>
                <td><xsl:value-of select="Instance"/></td>
                <td><xsl:value-of select="Header"/></td>
                <td><xsl:value-of select="Value"/></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
