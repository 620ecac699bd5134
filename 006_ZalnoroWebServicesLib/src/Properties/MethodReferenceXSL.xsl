<?xml version="1.0" encoding="utf-8"?>
<!--
  Turns a method reference document into one HTML page.
  The document:
    <MethodReference>
      <Method Name="PricingQuoteExGet" Hidden="false">
        <Description>text</Description>
        <Parameter Name="Security" Type="String" Description="text"/>
        <Column Name="Last" Type="Double" Description="text"/>
      </Method>
    </MethodReference>
  Hidden is "true" or "false" (absent means false). Parameters: MethodReferenceType (the client
  language the page is for), ServerName, ShowHidden (boolean: true lists hidden methods too).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <xsl:param name="MethodReferenceType"/>
  <xsl:param name="ServerName"/>
  <xsl:param name="ShowHidden" select="false()"/>

  <xsl:template match="/MethodReference">
    <html>
      <head><title><xsl:value-of select="$ServerName"/> Method Reference</title></head>
      <body>
        <h1><xsl:value-of select="$ServerName"/> Method Reference (<xsl:value-of select="$MethodReferenceType"/>)</h1>
        <xsl:apply-templates select="Method[$ShowHidden or not(@Hidden = 'true')]"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="Method">
    <h2><a name="{@Name}"><xsl:value-of select="@Name"/></a></h2>
    <p><xsl:value-of select="Description"/></p>
    <h3>Parameters</h3>
    <xsl:call-template name="fields"><xsl:with-param name="fields" select="Parameter"/></xsl:call-template>
    <h3>Columns</h3>
    <xsl:call-template name="fields"><xsl:with-param name="fields" select="Column"/></xsl:call-template>
  </xsl:template>

  <xsl:template name="fields">
    <xsl:param name="fields"/>
    <table border="1">
      <tr><th>Name</th><th>Type</th><th>Description</th></tr>
      <xsl:for-each select="$fields">
        <tr><td><xsl:value-of select="@Name"/></td><td><xsl:value-of select="@Type"/></td><td><xsl:value-of select="@Description"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
