<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's folder tree: each directory becomes a list item that carries its path. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/root">
    <ul><xsl:apply-templates select="directory" /></ul>
  </xsl:template>
  <xsl:template match="directory">
    <li path="{@rootRelativePath}"><xsl:value-of select="@name" />
      <xsl:if test="directory"><ul><xsl:apply-templates select="directory" /></ul></xsl:if>
    </li>
  </xsl:template>
</xsl:stylesheet>
