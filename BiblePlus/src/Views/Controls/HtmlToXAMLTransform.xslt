<?xml version="1.0" encoding="utf-8"?>
<!-- Turns an HTML fragment (wrapped in a div by HtmlFragmentDisplay) into a XAML FlowDocument: one
     paragraph; block elements end with a line break, b/strong, i/em, u and sup/sub keep their
     styling, and everything else contributes its text. -->
<xsl:stylesheet version="1.0"
                xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" indent="no" />

  <xsl:template match="/">
    <FlowDocument>
      <Paragraph>
        <xsl:apply-templates select="*" />
      </Paragraph>
    </FlowDocument>
  </xsl:template>

  <xsl:template match="p|div|li|h1|h2|h3|h4|h5|h6|blockquote">
    <xsl:apply-templates />
    <LineBreak />
  </xsl:template>

  <xsl:template match="br">
    <LineBreak />
  </xsl:template>

  <xsl:template match="b|strong">
    <Bold><xsl:apply-templates /></Bold>
  </xsl:template>

  <xsl:template match="i|em">
    <Italic><xsl:apply-templates /></Italic>
  </xsl:template>

  <xsl:template match="u">
    <Underline><xsl:apply-templates /></Underline>
  </xsl:template>

  <xsl:template match="sup">
    <Span BaselineAlignment="Superscript" FontSize="10"><xsl:apply-templates /></Span>
  </xsl:template>

  <xsl:template match="sub">
    <Span BaselineAlignment="Subscript" FontSize="10"><xsl:apply-templates /></Span>
  </xsl:template>

  <xsl:template match="text()">
    <Run><xsl:value-of select="." /></Run>
  </xsl:template>

  <xsl:template match="*">
    <xsl:apply-templates />
  </xsl:template>
</xsl:stylesheet>
