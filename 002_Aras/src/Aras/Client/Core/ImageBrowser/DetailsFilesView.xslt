<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's details grid: one row a picture with its URL, name, type and size. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="baseUrl" />
  <xsl:template match="/directory">
    <table>
      <xsl:for-each select="file">
        <tr url="{$baseUrl}/{@name}"><td><xsl:value-of select="@name" /></td><td><xsl:value-of select="@extension" /></td><td><xsl:value-of select="@filelength" /></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
