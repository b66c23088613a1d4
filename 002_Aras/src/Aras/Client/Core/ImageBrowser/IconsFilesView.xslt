<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's icons view: one image a picture, inside a root the caller strips. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="baseUrl" />
  <xsl:template match="/directory">
    <div>
      <xsl:for-each select="file">
        <img src="{$baseUrl}/{@name}" title="{@name}" />
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
