using System.Globalization;
using System.Net;
using System.Text;
using LcModel;
using Microsoft.Extensions.Localization;
using SolvaVel.Resources.ResourceFiles;

namespace SolvaVel.Services;

// Produces the SVG markup for the maintenance rose chart as a plain string. Each group's label
// is drawn as a radial callout from the middle of its wedge out to a packed label row on its side.
public static class MaintenanceRoseChartRenderer
{
    public record BucketDefinition(double Min, double Max, string Label, string Color);

    public static readonly BucketDefinition[] Buckets = new[]
    {
        new BucketDefinition(-1.0, -0.6, "Meget lav", "#4caf50"),
        new BucketDefinition(-0.6, -0.2, "Lav",       "#8bc34a"),
        new BucketDefinition(-0.2,  0.2, "Middel",    "#cddc39"),
        new BucketDefinition( 0.2,  0.6, "Høj",        "#ff9800"),
        new BucketDefinition( 0.6,  1.01, "Meget høj", "#f44336"),
    };

    public record Wedge(LcQuestions Group, double A1, double A2, double Ro, string Path,
        string Fill, double Opacity, bool Clickable, string Tooltip);

    public record RoseChartResult(List<Wedge> Wedges, string TextMarkup, bool HasData);

    public const double R = 250, Ri = 90, Bw = 32, Cx = 500, Cy = 300;
    private const double LabelMinAngle = 0.03490658503988659;   // ~2° — skip wedges too small to label meaningfully
    private const double Extension = 32;                        // how far callouts may reach past the outer rim
    private const double LabelLeftX = 220, LabelRightX = 780, TextGap = 10;
    private const double SlotMinY = 40, SlotMaxY = 560, MinGap = 26;

    public static RoseChartResult Build(IEnumerable<LcQuestions>? groupsSource, IStringLocalizer<AppResources> localizer)
    {
        var wedges = new List<Wedge>();
        // Order by label rather than raw Position.
        var groups = (groupsSource?.Where(g => !g.Exclude) ?? new List<LcQuestions>()).OrderBy(g => g.Label ?? "").ToList();
        // No groups yields HasData false and empty markup. BuildStandaloneSvg then returns an
        // empty string.
        if (groups.Count == 0) return new RoseChartResult(wedges, "", false);

        double total = (double)groups.Sum(g => g.Value);
        bool equalFallback = total <= 0;                                // spans must always cover the full circle, even at zero
        double cuAngle = 0;
        foreach (var g in groups)
        {
            // With a zero or negative total, four groups would each get π/2.
            double span = equalFallback ? (2 * Math.PI / groups.Count) : (2 * Math.PI * (double)g.Value / total);
            double a1 = cuAngle, a2 = cuAngle + span;
            cuAngle = a2;

            bool unanswered = !g.Questions.Any() || !g.Questions.All(q => q.IsAnswered);
            double score = unanswered ? 1.0 : g.NormalizedScore;        // unanswered → "Meget høj" (red), overriding an otherwise-low group score
            int bi = BucketIndex(score);
            var bucket = Buckets[bi];
            string fill = bucket.Color;
            double opacity = unanswered ? 0.45 : 0.85;

            // Worse buckets reach further out. Bucket 0 ends at 90+32=122, and bucket 4 ends at
            // 90+160=250, which is the outer rim R.
            double ro = Ri + Bw * (bi + 1);
            string path = ArcPath(a1, a2, Ri, ro);
            string tooltip = unanswered
                ? $"{g.Label} — {localizer["Ubesvarede"]} ({bucket.Label})"
                : $"{g.Label} — {bucket.Label} ({score.ToString("F2", CultureInfo.InvariantCulture)})";
            wedges.Add(new Wedge(g, a1, a2, ro, path, fill, opacity, Clickable: true, tooltip));
        }

        // Centre badge uses the bucket color of the average group score, with unanswered groups counted as 1.
        int rootBi = BucketIndex(groups.Average(g => g.Questions.Any() && g.Questions.All(q => q.IsAnswered) ? Math.Clamp(g.NormalizedScore, -1, 1) : 1.0));
        string rootFill = Buckets[rootBi].Color, rootLabel = Buckets[rootBi].Label;

        // ---- labels: one callout per wedge wide enough to label, split by side and packed to a
        // minimum gap; each line then runs from the wedge's middle out to its packed baseline.
        var callOuts = new List<CallOut>();
        foreach (var w in wedges)
        {
            if (w.A2 - w.A1 <= LabelMinAngle) continue;          // too small — stays unlabelled
            // Angles run clockwise from twelve o'clock: x = Cx + r*sin, y = Cy - r*cos. A sine ≥ 0
            // means the right half, from 0 to π.
            double mid = (w.A1 + w.A2) / 2, sN = Math.Sin(mid), cN = Math.Cos(mid);
            string side = sN >= 0 ? "R" : "L";
            double naturalY = Cy - (R + Extension) * cN;          // outer anchor height before packing
            callOuts.Add(new CallOut { W = w, S = sN, C = cN, Side = side, NaturalY = naturalY, LabelY = naturalY });
        }
        PackSide(callOuts, "R");
        PackSide(callOuts, "L");
        foreach (var co in callOuts)
        {
            // P0 sits halfway through the wedge; P1 is where the radial line reaches the packed label height,
            // kept at least 14 past P0 and no further than the outer reach.
            double midR = (Ri + co.W.Ro) / 2;
            co.P0x = Cx + midR * co.S;
            co.P0y = Cy - midR * co.C;
            double minR = midR + 14, maxR = R + Extension;
            // Solves Cy - r*C = LabelY for the radius where the radial line reaches the packed
            // height. Near the horizontal, C is close to zero and the quotient would blow up, so
            // the full reach is used instead.
            double lineR = Math.Abs(co.C) < 0.01 ? maxR : Math.Clamp((Cy - co.LabelY) / co.C, minR, maxR);
            co.P1x = Cx + lineR * co.S;
            co.P1y = Cy - lineR * co.C;
        }

        var sb = new StringBuilder();
        // Polylines: a white halo first, then the wedge-colored line on top.
        foreach (var co in callOuts)
        {
            double labelX = co.Side == "R" ? LabelRightX : LabelLeftX;
            // The path runs from P0 to P1, then vertically to the packed LabelY, then horizontally
            // to the label column.
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<polyline points=\"{0:F1},{1:F1} {2:F1},{3:F1} {2:F1},{4:F1} {5:F1},{4:F1}\" fill=\"none\" stroke=\"white\" stroke-width=\"4\" stroke-linecap=\"round\" stroke-linejoin=\"round\" />",
                co.P0x, co.P0y, co.P1x, co.P1y, co.LabelY, labelX));
        }
        // All halos are appended before any colored line, so no callout's halo covers a
        // neighbouring callout's colored line.
        foreach (var co in callOuts)
        {
            bool right = co.Side == "R";
            double labelX = right ? LabelRightX : LabelLeftX;
            // Right-side text starts just past the label column and left-side text ends just
            // before it, so both sides stay TextGap clear of the line end.
            string sp = right ? "start" : "end";
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<polyline points=\"{0:F1},{1:F1} {2:F1},{3:F1} {2:F1},{4:F1} {5:F1},{4:F1}\" fill=\"none\" stroke=\"{6}\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-opacity=\"0.9\" />",
                co.P0x, co.P0y, co.P1x, co.P1y, co.LabelY, labelX, co.W.Fill));
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<circle cx=\"{0:F1}\" cy=\"{1:F1}\" r=\"3.5\" fill=\"{2}\" stroke=\"white\" stroke-width=\"1.5\" />",
                co.P0x, co.P0y, co.W.Fill));
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<text x=\"{0:F1}\" y=\"{1:F1}\" text-anchor=\"{2}\" dominant-baseline=\"central\" font-size=\"16\" fill=\"#212121\">{3}</text>",
                (right ? labelX + TextGap : labelX - TextGap), co.LabelY, sp, WebUtility.HtmlEncode(co.W.Group.Label ?? "")));
        }

        // Centre badge.
        sb.Append(string.Format(CultureInfo.InvariantCulture, "<text x=\"{0:F2}\" y=\"{1:F2}\" text-anchor=\"middle\" font-size=\"17\" fill=\"#666\">{2}</text>", Cx, (double)276, WebUtility.HtmlEncode(localizer["Vurdering"].Value)));
        sb.Append(string.Format(CultureInfo.InvariantCulture, "<text x=\"{0:F2}\" y=\"{1:F2}\" text-anchor=\"middle\" font-size=\"29\" font-weight=\"700\" fill=\"{2}\">{3}</text>", Cx, (double)319, rootFill, WebUtility.HtmlEncode(rootLabel)));

        return new RoseChartResult(wedges, sb.ToString(), true);
    }

    public static string BuildStandaloneSvg(IEnumerable<LcQuestions>? groups, IStringLocalizer<AppResources> localizer)
    {
        var r = Build(groups, localizer);
        if (!r.HasData) return "";
        var sb = new StringBuilder();
        sb.Append("<svg viewBox=\"0 0 1000 600\" width=\"100%\" font-family=\"Inter, Roboto, Arial, Helvetica, sans-serif\" style=\"max-height:600px;display:block;margin:auto;\" xmlns=\"http://www.w3.org/2000/svg\">");
        for (int i = 0; i < Buckets.Length; i++)
        {
            // A ring centred at Ri+Bw*(i+0.5) with stroke width Bw fills exactly the band of
            // bucket i. For i=0 it is centred at 106 and covers 90..122.
            double ri = Ri + Bw * (i + 0.5);
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<circle cx=\"{0}\" cy=\"{1}\" r=\"{2:F2}\" fill=\"none\" stroke=\"{3}\" stroke-opacity=\"0.10\" stroke-width=\"{4:F2}\" />",
                Cx, Cy, ri, Buckets[i].Color, Bw));
        }
        foreach (var w in r.Wedges)
            sb.Append(string.Format(CultureInfo.InvariantCulture,
                "<path d=\"{0}\" fill=\"{1}\" fill-opacity=\"{2:F2}\" stroke=\"white\" stroke-width=\"1\"><title>{3}</title></path>",
                w.Path, w.Fill, w.Opacity, WebUtility.HtmlEncode(w.Tooltip)));
        sb.AppendFormat(CultureInfo.InvariantCulture, "<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" fill=\"white\" stroke=\"#e0e0e0\" stroke-width=\"1\" />", Cx, Cy, Ri);
        sb.AppendFormat(CultureInfo.InvariantCulture, "<circle cx=\"{0}\" cy=\"{1}\" r=\"{2}\" fill=\"none\" stroke=\"#e0e0e0\" stroke-width=\"1\" />", Cx, Cy, R);
        sb.Append(r.TextMarkup);
        sb.Append("</svg>");
        return sb.ToString();
    }

    public static int BucketIndex(double score)
    {
        double v = Math.Clamp(score, -1.0, 1.0);
        // Buckets are half-open [Min, Max). The last Max is 1.01 so that a clamped 1.0 still
        // matches. A NaN score fails every comparison and falls through to the last bucket.
        for (int i = 0; i < Buckets.Length; i++) if (v >= Buckets[i].Min && v < Buckets[i].Max) return i;
        return Buckets.Length - 1;
    }

    /// <summary>
    /// S and C are the sine and cosine of the wedge's mid angle. The P fields are filled only after
    /// packing.
    /// </summary>
    private class CallOut
    {
        public string Side = "R";
        public double S, C, NaturalY, LabelY, P0x, P0y, P1x, P1y;
        public Wedge W = null!;
    }

    // Walk in natural order keeping MinGap apart, then pull back up if the last callout
    // overflows the SlotMaxY bottom.
    private static void PackSide(List<CallOut> all, string side)
    {
        var side2 = all.Where(c => c.Side == side).OrderBy(c => c.NaturalY).ToList();
        // The forward pass only pushes labels down. If the last one passes SlotMaxY, the backward
        // pass pulls labels up from SlotMaxY and keeps the MinGap spacing. A crowded side can
        // therefore end above SlotMinY.
        double prev = SlotMinY - MinGap;
        foreach (var c2 in side2) { c2.LabelY = Math.Max(c2.NaturalY, prev + MinGap); prev = c2.LabelY; }
        if (side2.Count > 0 && side2[^1].LabelY > SlotMaxY)
        {
            double next = SlotMaxY + MinGap;
            for (int i = side2.Count - 1; i >= 0; i--) { side2[i].LabelY = Math.Min(side2[i].LabelY, next - MinGap); next = side2[i].LabelY; }
        }
    }

    public static string ArcPath(double a1, double a2, double ri, double ro)
    {
        // SVG draws nothing for an arc whose start and end points coincide, so a single group's
        // full 2π span is trimmed by 0.001 rad and leaves a hairline gap.
        a2 = a1 + Math.Min(a2 - a1, 2 * Math.PI - 1e-3);   // a full circle needs distinct arc end points
        // The large-arc flag is needed once a span exceeds π, or SVG picks the short way round.
        int large = (a2 - a1) > Math.PI ? 1 : 0;
        double x1o = Cx + ro * Math.Sin(a1), y1o = Cy - ro * Math.Cos(a1);
        double x2o = Cx + ro * Math.Sin(a2), y2o = Cy - ro * Math.Cos(a2);
        double x2i = Cx + ri * Math.Sin(a2), y2i = Cy - ri * Math.Cos(a2);
        double x1i = Cx + ri * Math.Sin(a1), y1i = Cy - ri * Math.Cos(a1);
        // The outer arc sweeps clockwise (1) and the inner arc returns counter-clockwise (0),
        // closing the ring segment.
        return string.Format(CultureInfo.InvariantCulture,
            "M {0:F2} {1:F2} A {2:F2} {2:F2} 0 {3} 1 {4:F2} {5:F2} L {6:F2} {7:F2} A {8:F2} {8:F2} 0 {3} 0 {9:F2} {10:F2} Z",
            x1o, y1o, ro, large, x2o, y2o, x2i, y2i, ri, x1i, y1i);
    }
}
