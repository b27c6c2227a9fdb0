<?xml version="1.0" encoding="utf-8"?>
<!-- Project upgrade step (4.1), run by DraneTec.ProjectVersionHandler.
     Identity transform: copies the project as it is (the load pipeline stamps the generator version afterwards). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8" omit-xml-declaration="yes"/>
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
