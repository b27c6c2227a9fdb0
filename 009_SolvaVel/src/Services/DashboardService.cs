/*
 * Builds dashboard SVG documents, returned as strings, for three cases: one version's cost and
 * emission figures, one version's maintenance figures, and a comparison of a project's active
 * versions. The single and compare builders load an SVG template once through the resource service
 * and cache it in a static field. Each call then deep-copies the template, blanks its template
 * texts, appends absolutely positioned text elements, and swaps placeholder rectangles (found by
 * id) for chart images or illustrations. The maintenance builder parses an inline blank template
 * instead and embeds a radar SVG directly. All three add the same footer line before serializing.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Humanizer;
using LcCalculation;
using LcInterfaces;
using LcModel;
using SolvaVel.Services;
using Microsoft.Extensions.Localization;
using LcViews;
using SolvaVel.Resources.ResourceFiles;

namespace AlvaNor.Services
{
    public class DashboardService : IDashboardService
    {

        /// <summary>
        /// Template cache shared by every instance. It is filled on the first single-alternative
        /// call and not modified afterwards, because each call edits a deep copy.
        /// </summary>
        private static XDocument? singlesvg;
        /// <summary>
        /// Same caching scheme as singlesvg, for the compare-alternatives template.
        /// </summary>
        private static XDocument? comparesvg;
        private readonly IStringLocalizer<AppResources> localizer;
        private readonly iSvgService svgService;
        private readonly IAppResourceService resourceService;

        /// <summary>LcView.Id for the grouped-bar alternatives chart (NPV components per alternative).</summary>
        public const string CompareNpvView = "summednetpresentvalues";

        /// <summary>LcView.Id for the grouped-bar alternatives chart (GWP components per alternative).</summary>
        public const string CompareGwpView = "gwpsummed";

        /// <summary>LcView.Id for the stacked-by-phase chart on the single-alternative dashboard.</summary>
        public const string AlternativeStackedView = "npvversionstacked";

        /// <summary>
        /// Vertical step between text rows in SVG user units. Rows are placed at multiples of it;
        /// for example, the header baseline is lineheight * 2 = 38.
        /// </summary>
        private int lineheight = 19;
        /// <summary>
        /// Only the compare dashboard uses these two offsets: values right-aligned at x + 200,
        /// units at x + 300, measured from the left panel's text start.
        /// </summary>
        private int col3OffSet = 300;
        private int col2OffSet = 200;
        /// <summary>
        /// Font sizes for headings (h2Size, h3Size), body rows (textSize) and the large card
        /// figures (SuperLarge).
        /// </summary>
        private int h2Size = 24;
        private int h3Size = 16;
        private int textSize = 12;
        private int SuperLarge = 50;
        /// <summary>
        /// Inner margin of panels. The left panel's text starts at 30 + 16 = 46, and the header
        /// title at padding * 2 = 32.
        /// </summary>
        private int padding = 16;

        public DashboardService(IStringLocalizer<AppResources> localizer, iSvgService svgService, IAppResourceService resourceService)
        {
            this.localizer = localizer;
            this.svgService = svgService;
            this.resourceService = resourceService;
        }

        /// <summary>
        /// Loads a dashboard SVG template from the platform resource and applies our house font.
        /// </summary>
        private async Task<XDocument> LoadDashboardSvgAsync(string filename)
        {
            // The path is relative to the resource root. Any read or parse failure is rethrown as
            // an InvalidOperationException that names the path and carries the original exception
            // as InnerException.
            var resourcePath = "wwwroot/Images/" + filename;
            XDocument svg;
            try
            {
                var svgText = await resourceService.ReadResourceTextAsync(resourcePath);
                svg = XDocument.Parse(svgText);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"Dashboard-skabelonen '{resourcePath}' kunne ikke indlæses: {ex.Message}", ex);
            }

            // Every element with a font-family attribute is retargeted, not just text elements, so
            // template text and the text added by PrintTextOnSvg share one font stack. Only
            // attribute values change, not the tree structure, so the lazy query is not disturbed
            // while the loop runs.
            var textElements = svg.Descendants().Where(el => el.Attribute("font-family") != null);

            foreach (var el in textElements)
            {
                el.Attribute("font-family").Value = "Inter, Roboto, Arial, Helvetica, sans-serif";
            }

            return svg;
        }

        private async Task<XDocument> LoadSvg(string filename)
        {
            // Thin pass-through used by both template-based builders.
            return await LoadDashboardSvgAsync(filename);
        }

        public async Task<string> MakeVersionDashboardSvgAsString(LcVersion version, string? chartPngDataUrl)
        {
            // On the first call the template is loaded and stored in the static cache; later calls
            // reuse it.
            if (singlesvg == null)
            {
                singlesvg = await LoadSvg("Dashboard_Single_Alternative.svg");
            }
            // Deep copy, so the edits below never reach the cached template that later calls copy
            // again.
            var svg = new XDocument(singlesvg);
            var ns = svg.Root.GetDefaultNamespace();

            // Dropping the root's fixed size leaves the rendered size to whoever embeds the
            // returned markup.
            svg.Root.Attribute("width")?.Remove();
            svg.Root.Attribute("height")?.Remove();

            // This query is lazy, so every SetSvgText call re-enumerates the current tree.
            // ClearTexts empties each template text's tspan so placeholder wording disappears,
            // while the ids remain for SetSvgText to fill.
            var texts = svg.Root.Descendants($"{{{ns}}}text");
            ClearTexts(ns, texts);

            var x = padding * 2;
            var y = lineheight * 2;
            // Header band: the title goes left at (32, 38) and the year right-aligned at x = 1584,
            // both in white. Project.Date must have a value, because .Value is read
            // unconditionally.
            PrintTextOnSvg(ns, svg.Root, x, y, h2Size, version.Project.Label + " - " + version.Label, "left", "#ffffff");

            PrintTextOnSvg(ns, svg.Root, 1600 - padding, y, h2Size, version.Project.Date.Value.Year.ToString(), "end", "#ffffff");


            // The five summary cards are centered at x = 480, 728, 976, 1224 and 1472 (a step of
            // col2 = 248), all on baseline y = 176.
            x = 480;
            y = 176;

            var col2 = 248;

            // Only element 0 of the acquire and non-recurring-cost lines is used. Their sum is the
            // capex shown on card 2.
            var val = version.Totals.GetByType(LcNewTotals.TotalsType.Maintotals);
            decimal[] acquire = val.GetLineValues("acquire", 120);
            decimal[] nonrec = val.GetLineUnsummedValues("nonrecurringcost", 120);

            var capex = acquire[0] + nonrec[0];

            // Capex as a whole percentage of NPV, or 0 when NPV is 0. For example, capex 2,500,000
            // against NPV 10,000,000 gives 25. Math.Round on decimal rounds halves to even, so
            // 12.5 becomes 12.
            var NpCost = (int)Math.Round(((version.Results.PostingsLcc.NetPresentValue != 0 ? ((capex) / version.Results.PostingsLcc.NetPresentValue) * 100 : 0)));
            // A missing GWP price percentage shows as 0%.
            var Percent = (int)Math.Round(version.Results.GwpPriceInPercents ?? 0);

            // Humanizer's ToMetric shortens with SI prefixes to one decimal; for example,
            // 12,345,678 becomes about 12.3M.
            PrintTextOnSvg(ns, svg.Root, x, y, SuperLarge, Convert.ToDouble(version.Results.PostingsLcc.NetPresentValue).ToMetric(decimals: 1), "middle", "#000000");
            PrintTextOnSvg(ns, svg.Root, x + col2, y, SuperLarge, Convert.ToDouble(capex).ToMetric(decimals: 1), "middle", "#000000");
            // The GWP price card figure stays empty when GwpPrice is exactly 0, though its title
            // and units below are still filled.
            if (version.Results.PostingsLcc.GwpPrice != 0)
            {
                PrintTextOnSvg(ns, svg.Root, x + col2 * 2, y, SuperLarge, Convert.ToDouble(version.Results.PostingsLcc.GwpPrice).ToMetric(decimals: 1), "middle", "#000000");
            }
            // Annuity per m² shows "?" when the floor area is null or zero, which avoids dividing
            // by zero.
            PrintTextOnSvg(ns, svg.Root, x + col2 * 3, y, SuperLarge, (version.GrossFloorArea != null && version.GrossFloorArea != 0 ? Convert.ToDouble(version.Results.PostingsLcc.AnnuityValue / version.GrossFloorArea).ToMetric(decimals: 1) : "?"), "middle", "#000000");
            PrintTextOnSvg(ns, svg.Root, x + col2 * 4, y, SuperLarge, version.Results.Gwp2PerM2PerYear != null ? version.Results.Gwp2PerM2PerYear.Value.ToString("N1") : "?", "middle", "#000000");




            // Titles and units go into template placeholders by id. Any id absent from the
            // template is skipped without error.
            SetSvgText(texts, ns, "smallcard_1_title", localizer["NetPresentValue"], "left");
            SetSvgText(texts, ns, "smallcard_1_units", localizer["DKK"], "left");

            SetSvgText(texts, ns, "smallcard_2_title", localizer["Anlægsomkostning"], "left");
            SetSvgText(texts, ns, "smallcard_2_units", $"{localizer["DKK"]}  ({NpCost}% {localizer["Of"]} Npv)", "left");

            SetSvgText(texts, ns, "smallcard_3_title", localizer["GwpPrice"], "left");
            SetSvgText(texts, ns, "smallcard_3_units", $"{localizer["DKK"]}  ({Percent}% {localizer["Of"]} Npv)", "left");

            SetSvgText(texts, ns, "smallcard_4_title", localizer["AnnuityValuePerAreaUnit"], "left");
            SetSvgText(texts, ns, "smallcard_4_units", localizer["DKK/m²/år"], "left");

            SetSvgText(texts, ns, "smallcard_5_title", localizer["Gwp"], "left");
            SetSvgText(texts, ns, "smallcard_5_units", "kg CO2-ækv/m²/år", "left");


            // mainlabels, mainvalues and mainpercent are parallel arrays of twelve entries, read
            // by the same index in the loop below. Reordering one requires reordering all three.
            var mainlabels = new string[]{
                localizer["Acquire"],
                localizer["NonRecurringCost"],
                localizer["Maintain"],
                localizer["Restore"],
                localizer["EndOfLife"],
                localizer["Manage"],
                localizer["Supply"],
                localizer["Cleaning"],
                localizer["Income"],
                localizer["NonRecurringIncome"],
                localizer["GWPPrice"],
                localizer["Residual"]
            };

            var mainvalues = new string[]{
                Convert.ToDouble(version.Results.PostingsLcc.Acquire).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.NonRecurringCost).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Maintain).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Restore).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.EndOfLife).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Manage).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Supply).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Cleaning).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Income).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.NonRecurringIncome).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.GwpPrice).ToMetric(decimals: 1),
                Convert.ToDouble(version.Results.PostingsLcc.Residual).ToMetric(decimals: 1)
            };

            // Each posting's share of NPV as a fraction. For example, Maintain 1,000,000 of NPV
            // 4,000,000 is 0.25, printed as "25%". The residual share is negated, while its amount
            // in mainvalues is not. With NPV 0, the default array yields twelve zeros.
            var mainpercent = version.Results.PostingsLcc.NetPresentValue != 0
                ? new decimal[]
                {
                    version.Results.PostingsLcc.Acquire / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.NonRecurringCost / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Maintain / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Restore / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.EndOfLife / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Manage / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Supply / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Cleaning / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.Income / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.NonRecurringIncome / version.Results.PostingsLcc.NetPresentValue,
                    version.Results.PostingsLcc.GwpPrice / version.Results.PostingsLcc.NetPresentValue,
                    - version.Results.PostingsLcc.Residual / version.Results.PostingsLcc.NetPresentValue
                }
                : new decimal[12];

            // Left panel: text starts at x = 46. The heading baseline is 80 + 16 + 19 = 115, and
            // the column captions sit one row lower.
            x = 30 + padding;
            y = 80 +padding + lineheight;
            PrintTextOnSvg(ns, svg.Root, x, y, h2Size, localizer["MainPostings"], "left", "#000000");
            y += lineheight;
            col2 = 210;
            var col3 = 270;
            PrintTextOnSvg(ns, svg.Root, x + col2, y, textSize, "DKK", "end", "#000000");
            PrintTextOnSvg(ns, svg.Root, x + col3, y, textSize, "% " + localizer["of"] + " " + localizer["NPV"], "end", "#000000");

            y += lineheight * 2;
            // One row per posting, 19 units apart. The three columns are label at x, amount
            // right-aligned at x + 210, and percentage right-aligned at x + 270.
            for (var label = 0; label < mainlabels.Count(); label++)
            {
                PrintTextOnSvg(ns, svg.Root, x, y, textSize, mainlabels[label], "left", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col2, y, textSize, mainvalues[label], "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col3, y, textSize, decimal.Round(100 * mainpercent[label]) + "%", "end", "#000000");
                y += lineheight;
            }

            y += lineheight;
            PrintTextOnSvg(ns, svg.Root, x, y, textSize, localizer["GrossFloorArea"], "left", "#000000");
            // The area uses default decimal formatting and is blank when unknown.
            PrintTextOnSvg(ns, svg.Root, x + col2, y, textSize, version.GrossFloorArea?.ToString() ?? "", "end", "#000000");
            PrintTextOnSvg(ns, svg.Root, x + col3, y, textSize, "m2", "end", "#000000");


            // The stacked chart replaces the chartarea_1 placeholder, with a caption above it.
            // With no PNG, or no such placeholder, the template stays as it is.
            var chartarea = svg.Root.Descendants().Where(e => e.Attribute("id")?.Value == "chartarea_1").FirstOrDefault();
            InsertImage(ns, svg.Root, chartarea, chartPngDataUrl,
                ChartCaption(AlternativeStackedView, localizer["Unit_Kroner"]));

            // Illustration precedence: the report image from ReportImages.Src first, then the
            // version's own SVG, then the project's SVG. If none exists, nothing is inserted.
            var illu = svg.Root.Descendants().Where(e => e.Attribute("id")?.Value == "illustration_1").FirstOrDefault();
            var cardSrc = ReportImages.Src(version);
            if (cardSrc != null)
            {
                InsertImage(illu, cardSrc);
            }
            else
            {
                var svgIllu = version.Svg ?? version.Project.Svg;
                if (svgIllu != null)
                {
                    InsertSvgAsImage(illu, svgIllu.OuterXml);
                }
            }

            // Footer and serialization are shared with the other two builders.
            PrintFooter(ns, svg.Root, version.Project);

            return svg.ToString();
        }

        public async Task<string> MakeMaintenanceDashboardSvgAsString(LcVersion version, string? radarSvg)
        {
            // Blank 3-column dashboard template; the right-hand panel (maintenance_chartarea) is
            // replaced with the maintenance radar.
            var blank = XDocument.Parse(@"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 1600 900"" fill=""none"">
  <rect width=""1600"" height=""900"" fill=""#EFEFEF""/>
  <rect width=""1600"" height=""59"" fill=""#687E96""/>
  <rect x=""30"" y=""80"" width=""380"" height=""727"" rx=""12"" fill=""white""/>
  <rect x=""426"" y=""80"" width=""1144"" height=""727"" rx=""12"" fill=""white""/>
  <rect x=""30"" y=""817"" width=""1540"" height=""66"" rx=""12"" fill=""white""/>
  <rect id=""maintenance_chartarea"" x=""446"" y=""90"" width=""970"" height=""707"" fill=""none""/>
</svg>");
            // The default namespace comes from the xmlns on the inline root, so added elements
            // land in the SVG namespace.
            var ns = blank.Root.GetDefaultNamespace();
            blank.Root.Attribute("width")?.Remove();
            blank.Root.Attribute("height")?.Remove();

            var project = version.Project;
            // Same header layout as the other dashboards: title at (32, 38), year right-aligned at
            // 1584.
            PrintTextOnSvg(ns, blank.Root, padding * 2, lineheight * 2, h2Size,
                project.Label + " - " + version.Label, "left", "#ffffff");
            PrintTextOnSvg(ns, blank.Root, 1600 - padding, lineheight * 2, h2Size,
                project.Date.Value.Year.ToString(), "end", "#ffffff");

            // Left panel (30..410) — maintenance summary, 3 columns:
            //   label at x | value at x+290 (right-aligned, "end") | unit at x+345 (right-aligned, "end")
            int x = 30 + padding;
            int y = 80 + padding + lineheight;
            // The value column ends at 46 + 290 = 336 and the unit column at 46 + 345 = 391.
            int valueCol = x + 290;
            int unitCol  = x + 345;
            PrintTextOnSvg(ns, blank.Root, x, y, h2Size, localizer["Maintenance"], "left", "#000000");
            y += lineheight * 2;

            // The calculation type selected for this version.
            var mt = project?.MaintenancePrerequisites?.Children
                .FirstOrDefault(c => c.Name == version.MaintenanceCalculationType);

            // With no maintenance prerequisites, or no child whose Name matches the version's
            // calculation type, the left panel shows only its heading.
            if (mt != null)
            {
                PrintTextOnSvg(ns, blank.Root, x, y, h3Size, mt.Label, "left", "#000000");
                y += lineheight * 2;

                // The price per m² is printed with no decimals, using current-culture grouping.
                double pricePerM2 = ComputeMaintenancePricePerM2(version, mt);
                PrintTextOnSvg(ns, blank.Root, x, y, textSize, localizer["Label_EstimatedMaintenancePricePerM2"], "left", "#000000");
                PrintTextOnSvg(ns, blank.Root, valueCol, y, textSize, pricePerM2.ToString("N0"),  "end", "#000000");
                PrintTextOnSvg(ns, blank.Root, unitCol,  y, textSize, "kr/m²", "end", "#000000");
                y += lineheight;

                // Annual cost is the price times gross floor area, for example 150 kr/m² × 2,000
                // m² = 300,000 kr. An unknown area counts as 0, making the cost 0.
                decimal annualCost = (decimal)pricePerM2 * (version.GrossFloorArea ?? 0m);
                PrintTextOnSvg(ns, blank.Root, x, y, textSize, localizer["Label_AnnualMaintenanceCost"], "left", "#000000");
                PrintTextOnSvg(ns, blank.Root, valueCol, y, textSize, Convert.ToDouble(annualCost).ToMetric(decimals: 2), "end", "#000000");
                PrintTextOnSvg(ns, blank.Root, unitCol,  y, textSize, "kr", "end", "#000000");
                y += lineheight;

                // A null NPV, when the rate book can't be built, is shown as "-".
                decimal? npv = ComputeMaintenanceNpv(version, annualCost);
                PrintTextOnSvg(ns, blank.Root, x, y, textSize, localizer["Label_MaintenanceNPV"], "left", "#000000");
                PrintTextOnSvg(ns, blank.Root, valueCol, y, textSize, npv.HasValue ? Convert.ToDouble(npv.Value).ToMetric(decimals: 2) : "-", "end", "#000000");
                PrintTextOnSvg(ns, blank.Root, unitCol,  y, textSize, "kr", "end", "#000000");
                y += lineheight * 2;
            }

            // Right panel — radar SVG, replaces the blank chartarea
            var rightPanel = blank.Root.Descendants().FirstOrDefault(e => e.Attribute("id")?.Value == "maintenance_chartarea");
            // If the radar markup is null, empty or not well-formed XML, the transparent
            // placeholder rectangle stays.
            InsertSvgInline(rightPanel, radarSvg);

            PrintFooter(ns, blank.Root, project);
            return blank.ToString();
        }

        /// <summary>
        /// Picks a representative price per m² for the chosen calculation type. The first three child
        /// entries hold the pessimistic, middle and optimistic reference values; the normalized user-survey
        /// score selects or interpolates between them.
        /// </summary>
        internal static double ComputeMaintenancePricePerM2(LcVersion version, LcNode bt)
        {
            // At least three children are required; with fewer, the price is 0. Each of the first
            // three must carry a Unitprice, since casting a null one throws.
            var values = bt.Children.ToList();
            if (values.Count < 3)
                return 0;

            double pessimistic = (double)values[0].Unitprice!;
            double parents     = (double)values[1].Unitprice!;
            double optimistic  = (double)values[2].Unitprice!;

            // With no knowledge survey, or no flats, the score is taken over an empty sequence.
            var knowledge    = version.Knowledge?.Flats?.OfType<LcQuestions>() ?? Enumerable.Empty<LcQuestions>();
            var avgExUser    = LcQuestions.OverallNormalizedScore(knowledge) / 2.0; // −1..+1

            // Piecewise linear mapping from the score to a price. At or below -0.8 the result is
            // pessimistic; at or above 0.8 it is optimistic. Between those points it moves
            // linearly through parents at 0, so the curve is continuous.
            const double threshold = 0.8;
            if (avgExUser <= -threshold) return pessimistic;
            if (avgExUser >=  threshold) return optimistic;

            if (avgExUser < 0)
            {
                // For example, a score of -0.4 gives t = 0.5; with pessimistic 200 and parents
                // 150, the price is 175.
                double t = (avgExUser + threshold) / threshold;
                return pessimistic + (parents - pessimistic) * t;
            }
            else
            {
                // For example, a score of 0.4 gives t = 0.5; with parents 150 and optimistic 100,
                // the price is 125.
                double t = avgExUser / threshold;
                return parents + (optimistic - parents) * t;
            }
        }

        /// <summary>
        /// Computes the present value of the annual maintenance cost over the project's analysis period
        /// by summing the escalated discount factors from year 1, returned negated. When the version has a
        /// per-year plan (<c>PlanMaintenanceLine</c>) its values over the period are summed instead.
        /// Returns null when the rate book can't be built.
        /// </summary>
        internal static decimal? ComputeMaintenanceNpv(LcVersion version, decimal annualCost)
        {
            // A per-year plan takes priority and ignores annualCost. It sums plan[1] up to
            // plan[min(End, Length - 1)], skipping index 0. For example, End 3 with plan [x, 10,
            // 20, 30, 40] returns -60.
            if (version.PlanMaintenanceLine is { } plan)
            {
                decimal npv = 0m;
                int horizon = version.End.GetValueOrDefault();
                for (int year = 1; year <= horizon && year < plan.Length; year++)
                    npv += plan[year];
                return -npv;
            }

            // A zero cost returns 0 before the project check, so no project is needed in that
            // case.
            if (annualCost == 0m) return 0m;
            if (version.Project == null) return null;

            // The factors are indexed by year and escalated with the version's development
            // settings. A null array means the rate book could not supply them.
            var discountFactors = RateBook.FromProject(version.Project)
                .EscalateDiscountFactors(version.DevelopmentSet, version.Indexdevelopment);
            if (discountFactors == null) return null;

            // A missing End gives a zero horizon, so no years are summed and the result is 0.
            // Example: factors [1, 0.97, 0.94], cost 1,000 and End 2 give -(970 + 940) = -1,910.
            int horizonYears = version.End.GetValueOrDefault();
            decimal niveauPV = 0m;
            for (int year = 1; year <= horizonYears && year < discountFactors.Length; year++)
                niveauPV += discountFactors[year] * annualCost;

            return -niveauPV;
        }

        private void PrintFooter(XNamespace ns, XElement parent, LcProject project)
        {
            // Project.Report must contain a child named "clientinformation", because First throws
            // otherwise. Only its children with non-empty Text are kept.
            var clientinformation = project.Report.Children
                .First(c => c.Name == "clientinformation")
                .Children.Where(c => !string.IsNullOrEmpty(c.Text))
                .Select(c => c.Text).ToList();
            // The description, truncated by Humanizer to 100 characters, is used only when no
            // client information text exists. Otherwise the texts are joined with " - ".
            var text = project.Description.Truncate(100);
            if (clientinformation.Count > 0)
                text = string.Join(" - ", clientinformation);

            // Footer baseline at (50, 854) in 16-unit text, inside the bottom band.
            PrintTextOnSvg(ns, parent, 50, 854, 16, text, "left", "#000000");
        }

        /// <summary>
        /// Chart caption: the catalog view's display name (chart controls refer to It
        /// by Id) plus the unit. Falls back to the Id for a static 1.x view (Id = key).
        /// </summary>
        private string ChartCaption(string viewId, string unit)
            => (Presets.ById(viewId)?.DisplayName(k => localizer[k]) ?? viewId) + " (" + unit + ")";

        /// <summary>
        /// Captionless form: the image covers the whole placeholder, and no namespace or root is
        /// needed.
        /// </summary>
        private void InsertImage(XElement chartarea, string? base64)
        {
            InsertImage(null, null, chartarea, base64, null);
        }

        /// <summary>Inserts a PNG image into the chart area. When caption != null, the title
        /// is rendered as an SVG text element above the image; otherwise the image fills the
        /// entire area unchanged from the legacy 1.x behaviour.</summary>
        private void InsertImage(XNamespace? ns, XElement? root, XElement chartarea, string? base64, string? caption)
        {
            // A missing placeholder or missing image source leaves the document unchanged.
            if (chartarea == null) return;
            if (base64 == null) return;

            // The placeholder must carry x, y, width and height, because a missing one throws on
            // .Value.
            var x = chartarea.Attribute("x").Value;
            var y = chartarea.Attribute("y").Value;
            var width  = chartarea.Attribute("width").Value;
            var height = chartarea.Attribute("height").Value;

            // A caption is drawn only with a root and integer-parsable x, y and height; otherwise
            // the image fills the full area. For example, y = 100 and height = 400 put the caption
            // baseline at 116 and the image at y 123 with height 377, reserving 23.
            if (!string.IsNullOrEmpty(caption) && root != null
                && int.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out var ix)
                && int.TryParse(y, NumberStyles.Any, CultureInfo.InvariantCulture, out var iy)
                && int.TryParse(height, NumberStyles.Any, CultureInfo.InvariantCulture, out var ih))
            {
                // Reserve space at top of the chart area for the title.
                var reserve = lineheight + 4;
                PrintTextOnSvg(ns, root, ix + 4, iy + h3Size, h3Size, caption, "left", "#000000");
                y = (iy + reserve).ToString(CultureInfo.InvariantCulture);
                height = (ih - reserve).ToString(CultureInfo.InvariantCulture);
            }

            // The image takes the placeholder's namespace and position in the tree. Because
            // ReplaceWith keeps document order, it is painted where the rectangle was.
            var image = new XElement(chartarea.Name.Namespace + "image");
            image.SetAttributeValue("href", base64);
            image.SetAttributeValue("x", x);
            image.SetAttributeValue("y", y);
            image.SetAttributeValue("width", width);
            image.SetAttributeValue("height", height);

            chartarea.ReplaceWith(image);
        }

        /// <summary>
        /// Embeds chart markup as a nested svg element instead of an image, so the chart stays
        /// vector content inside the dashboard.
        /// </summary>
        private static void InsertSvgInline(XElement chartarea, string? chartSvg)
        {
            if (chartarea == null) return;
            if (string.IsNullOrEmpty(chartSvg)) return;

            XElement inline;
            // Malformed markup is ignored, and the placeholder stays.
            try { inline = XElement.Parse(chartSvg); }
            catch (XmlException) { return; }

            // Elements without a namespace are moved into the dashboard's default namespace so
            // they render as SVG. Elements in any other namespace keep theirs, and attributes are
            // not touched.
            var ns = chartarea.GetDefaultNamespace();
            foreach (var e in inline.DescendantsAndSelf())
            {
                if (e.Name.Namespace == XNamespace.None || e.Name.Namespace == ns)
                    e.Name = ns + e.Name.LocalName;
            }

            // The chart's own size and style are dropped so the placeholder geometry governs. With
            // "xMidYMid meet", the chart scales uniformly and is centered in that box, and
            // overflow visible lets content outside its viewBox still draw.
            inline.Attribute("width")?.Remove();
            inline.Attribute("height")?.Remove();
            inline.Attribute("style")?.Remove();

            inline.SetAttributeValue("x",      chartarea.Attribute("x")?.Value);
            inline.SetAttributeValue("y",      chartarea.Attribute("y")?.Value);
            inline.SetAttributeValue("width",  chartarea.Attribute("width")?.Value);
            inline.SetAttributeValue("height", chartarea.Attribute("height")?.Value);
            inline.SetAttributeValue("preserveAspectRatio", "xMidYMid meet");
            inline.SetAttributeValue("overflow", "visible");

            chartarea.ReplaceWith(inline);
        }

        private void InsertSvgAsImage(XElement chartarea, string? chartSvg)
        {
            if (chartarea == null) return;
            if (string.IsNullOrEmpty(chartSvg)) return;

            // The markup passes through svgService.FixSkiaBaselineProblem before embedding.
            chartSvg = svgService.FixSkiaBaselineProblem(chartSvg);

            var image = new XElement(chartarea.Name.Namespace + "image");
            // SVG has to have the xmlns attribute in the <svg> element
            if (!chartSvg.Contains("xmlns"))
            {
                chartSvg = chartSvg.Replace("<svg", "<svg xmlns=\"http://www.w3.org/2000/svg\"");
            }
            // The markup becomes a base64 data URL on an image element, so it renders in isolation
            // from the dashboard's own styles and ids.
            var bytes = Encoding.UTF8.GetBytes(chartSvg);
            var base64 = "data:image/svg+xml;base64," + Convert.ToBase64String(bytes);
            image.SetAttributeValue("href", base64);
            image.SetAttributeValue("x", chartarea.Attribute("x").Value);
            image.SetAttributeValue("y", chartarea.Attribute("y").Value);
            image.SetAttributeValue("width", chartarea.Attribute("width").Value);
            image.SetAttributeValue("height", chartarea.Attribute("height").Value);

            chartarea.ReplaceWith(image);
        }

        private void SetSvgText(IEnumerable<XElement> texts, XNamespace ns, string id, string text, string align = "left")
        {
            // Only the first text element with the id is used, and it must contain a tspan child,
            // which receives both the text and the anchor.
            var element = texts.Where(e => e.Attribute("id")?.Value == id).FirstOrDefault();
            if (element != null)
            {
                element.Element($"{{{ns}}}tspan").SetValue(text);
                element.Element($"{{{ns}}}tspan").SetAttributeValue("text-anchor", align);
            }
        }

        public async Task<string> MakeCompareDashboardSvgAsString(LcProject project, string? chart1PngDataUrl, string? chart2PngDataUrl)
        {
            // Without active versions, the result is an empty string and no template is loaded.
            if (project.ActiveVersions.Count() < 1) return "";

            if (comparesvg == null)
            {
                comparesvg = await LoadSvg("Dashboard_CompareAlternatives.svg");
            }
            // Same copy-then-edit scheme as the single dashboard, so the cached template stays
            // untouched.
            var svg = new XDocument(comparesvg);
            var ns = svg.Root.GetDefaultNamespace();

            svg.Root.Attribute("width")?.Remove();
            svg.Root.Attribute("height")?.Remove();

            var texts = svg.Root.Descendants($"{{{ns}}}text");
            ClearTexts(ns, texts);

            var x = padding * 2;
            var y = lineheight * 2;
            PrintTextOnSvg(ns, svg.Root, x, y, h2Size, project.Label, "left", "#ffffff");

            PrintTextOnSvg(ns, svg.Root, 1600 - padding, y, h2Size, project.Date.Value.Year.ToString(), "end", "#ffffff");


            x = 30 + padding;
            y = 80 + padding + lineheight;

            // Left panel text starts at x = 46, y = 91, and the heading baseline lands at 110.
            x = 30;
            y = 75;
            x += padding;
            y += padding;

            y += lineheight;
            PrintTextOnSvg(ns, svg.Root, x, y, h2Size, localizer["Alternatives"], "left", "#000000");
            y += lineheight * 2;

            // At most five active versions, ordered by NPV from highest to lowest. The three
            // ranking lists below use this same subset.
            var versions = project.ActiveVersions.OrderByDescending(v => v.Results.PostingsLcc.NetPresentValue).Take(5).ToList();


            for (var i = 0; i < versions.Count(); i++)
            {
                var version = versions[i];

                PrintTextOnSvg(ns, svg.Root, x, y, h3Size, version.Name.Truncate(32), "left", "#000000");
                // The per-version rows start 4 units below the name, since 19 / 4 truncates to 4.
                // Each version block is 126 units tall, so five blocks span 630.
                y += lineheight / 4;

                PrintTextOnSvg(ns, svg.Root, x + padding, y + lineheight, textSize, localizer["GrossFloorArea"], "left", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + padding, y + (lineheight * 2), textSize, localizer["NetPresentValue"], "left", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + padding, y + (lineheight * 3), textSize, localizer["Residual"], "left", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + padding, y + (lineheight * 4), textSize, localizer["AnnuityValue"], "left", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + padding, y + (lineheight * 5), textSize, localizer["Gwp"], "left", "#000000");


                // Values are right-aligned at x + 200 and units at x + 300. The floor area uses N0
                // grouping.
                PrintTextOnSvg(ns, svg.Root, x + col2OffSet, y + lineheight, textSize, version.GrossFloorArea.HasValue ? version.GrossFloorArea.Value.ToString("N0") : "", "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col2OffSet, y + (lineheight * 2), textSize, Convert.ToDouble(version.Results.PostingsLcc.NetPresentValue).ToMetric(decimals: 1), "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col2OffSet, y + (lineheight * 3), textSize, Convert.ToDouble(version.Results.PostingsLcc.Residual).ToMetric(decimals: 1), "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col2OffSet, y + (lineheight * 4), textSize, Convert.ToDouble(version.Results.PostingsLcc.AnnuityValue).ToMetric(decimals: 1), "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col2OffSet, y + (lineheight * 5), textSize, Convert.ToDouble(version.Results.Gwp2PerM2PerYear).ToMetric(decimals: 1), "end", "#000000");


                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y + lineheight, textSize, "DKK", "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y + (lineheight * 2), textSize, "DKK", "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y + (lineheight * 3), textSize, "DKK", "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y + (lineheight * 4), textSize, "DKK", "end", "#000000");
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y + (lineheight * 5), textSize, localizer["Gwp2PerM2PerYear"], "end", "#000000");

                y += 126;
            }

            //NPV
            var OffsetX = x;
            // The three ranking lists share baseline y = 660 and start at x = 446, 846 and 1246.
            var offsetY = 660;
            var diff = 400;
            x = OffsetX + diff;
            y = offsetY;
            PrintTextOnSvg(ns, svg.Root, x, y, h3Size, localizer["AlternativesOrderedByNetPresentValue"], "left", "#000000");

            y += lineheight * 2;

            // The first entry, with the highest NPV, gets the BestNv label. Every other entry
            // shows (NPV − first) / first × 100; for example, 9,000,000 against 10,000,000 gives
            // -10.0. A first NPV of 0 makes every difference 0.
            var versionsOrderedbyNpv = versions.OrderByDescending(v => v.Results.PostingsLcc.NetPresentValue).ToList();
            var npv_norm = versionsOrderedbyNpv.First().Results.PostingsLcc.NetPresentValue;

            for (var i = 0; i < versionsOrderedbyNpv.Count(); i++)
            {
                var version = versionsOrderedbyNpv[i];
                var npv = npv_norm != 0 ? ((version.Results.PostingsLcc.NetPresentValue - npv_norm) / npv_norm) * 100m : 0m;


                PrintTextOnSvg(ns, svg.Root, x, y, textSize, version.Name.Truncate(32), "left", "#000000");

                var sign = i == 0 ? $"({localizer["BestNv"]})" : "+ " + npv.ToString("N1") + " %";
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y, textSize, sign, "end", "#000000");
                y += lineheight;
            }


            //GWP

            x = OffsetX + (diff * 2);
            y = offsetY;
            PrintTextOnSvg(ns, svg.Root, x, y, h3Size, localizer["AlternativesOrderedByGwp"], "left", "#000000");

            y += lineheight * 2;

            // Ordered by LCA sum from lowest to highest; the first entry gets LowestEmission. For
            // example, sums 500 and 600 print 20.0 for the second entry.
            var versionsOrderedbyGwp = versions.OrderBy(v => v.Results.PostingsLca.Sum).ToList();
            var gwp_norm = versionsOrderedbyGwp.First().Results.PostingsLca.Sum;

            for (var i = 0; i < versionsOrderedbyGwp.Count(); i++)
            {
                var version = versionsOrderedbyGwp[i];
                var gwp = gwp_norm != 0 ? ((version.Results.PostingsLca.Sum - gwp_norm) / gwp_norm) * 100m : 0m;

                PrintTextOnSvg(ns, svg.Root, x, y, textSize, version.Name.Truncate(32), "left", "#000000");
                var sign = i == 0 ? $"({localizer["LowestEmission"]})" : "+ " + gwp.ToString("N1") + " %";
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y, textSize, sign, "end", "#000000");

                y += lineheight;
            }



            x = OffsetX + (diff * 3);
            y = offsetY;
            PrintTextOnSvg(ns, svg.Root, x, y, h3Size, localizer["AlternativesOrderedByGwpPrice"], "left", "#000000");

            y += lineheight * 2;

            // Ordered by GWP price from highest to lowest, and the first entry gets the
            // LowestGwpPrice label. For example, first -200 and next -300 give (-300 + 200) / -200
            // × 100 = 50.0.
            var versionsOrdererByGwpPrice = versions.OrderByDescending(v => v.Results.PostingsLcc.GwpPrice).ToList();
            var gwpPrice_norm = versionsOrdererByGwpPrice.First().Results.PostingsLcc.GwpPrice;

            for (var i = 0; i < versionsOrdererByGwpPrice.Count(); i++)
            {
                var version = versionsOrdererByGwpPrice[i];
                var gwpPrice = gwpPrice_norm != 0 ? ((version.Results.PostingsLcc.GwpPrice - gwpPrice_norm) / gwpPrice_norm) * 100m : 0m;


                PrintTextOnSvg(ns, svg.Root, x, y, textSize, version.Name.Truncate(32), "left", "#000000");


                var sign = i == 0 ? $"({localizer["LowestGwpPrice"]})" : "+ " + gwpPrice.ToString("N1") + " %";
                PrintTextOnSvg(ns, svg.Root, x + col3OffSet, y, textSize, sign, "end", "#000000");

                y += lineheight;
            }


            // NPV comparison graph
            var chartarea = svg.Root.Descendants().Where(e => e.Attribute("id")?.Value == "chartarea_1").FirstOrDefault();
            InsertImage(ns, svg.Root, chartarea, chart1PngDataUrl,
                ChartCaption(CompareNpvView, localizer["Unit_Kroner"]));

            // GWP comparison graph
            chartarea = svg.Root.Descendants().Where(e => e.Attribute("id")?.Value == "chartarea_2").FirstOrDefault();
            InsertImage(ns, svg.Root, chartarea, chart2PngDataUrl,
                ChartCaption(CompareGwpView, "kg CO₂e"));

            PrintFooter(ns, svg.Root, project);

            return svg.ToString();
        }

        private void PrintTextOnSvg(XNamespace ns, XElement parent, int x, int y, int fontsize, string text, string align = "left", string fill = "#000000")
        {
            // Each call appends a new text element at the end of the parent, so it paints over
            // earlier content. Its single bold tspan carries the absolute position and anchor,
            // while the text element carries the fill, size and font stack.
            var tspan = new XElement(ns + "tspan", new XAttribute("x", x), new XAttribute("y", y), new XAttribute("text-anchor", align), new XAttribute("font-weight", "bold"), text);
            var element = new XElement(ns + "text", new XAttribute("fill", fill), new XAttribute("space", "preserve"),
                new XAttribute("style", "white-space:pre"), new XAttribute("font-family", "Inter, Roboto, Arial, Helvetica, sans-serif"), new XAttribute("font-size", fontsize), new XAttribute("letter-spacing", "0em"), tspan);

            parent.Add(element);
        }

        private void ClearTexts(XNamespace ns, IEnumerable<XElement> texts)
        {
            // Every template text element must contain a tspan child, since Element returns null
            // otherwise. Only the first tspan of each is emptied.
            foreach (var el in texts)
            {
                el.Element($"{{{ns}}}tspan").SetValue("");
            }
        }
    }
}
