using System.Collections.Generic;
using LcViews;

namespace PdfMaker;

/// <summary>A block of content that can be laid out in a PDF body.</summary>
public abstract record ReportBlock;

/// <summary>Heading text with a level.</summary>
public sealed record HeadingBlock(int Level, string Text) : ReportBlock;

/// <summary>Body text.</summary>
public sealed record ParagraphBlock(string Text) : ReportBlock;

/// <summary>Label/value rows.</summary>
public sealed record KeyValueBlock(IReadOnlyList<(string Key, string Value)> Rows) : ReportBlock;

/// <summary>An embedded image with a caption and a scale in percent.</summary>
public sealed record ImageBlock(byte[] Bytes, string Caption, int ScalePercent = 100) : ReportBlock;

/// <summary>An embedded table with a title.</summary>
public sealed record TableBlock(string Title, TableResult Table) : ReportBlock;

/// <summary>An embedded chart, given as a rendered PNG image.</summary>
public sealed record ChartBlock(string Title, byte[] Png) : ReportBlock;

/// <summary>A grouping of blocks.</summary>
public sealed record SectionBlock(IReadOnlyList<ReportBlock> Blocks) : ReportBlock;
