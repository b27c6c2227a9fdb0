/*
 * Builds the markup content of an output subsection by filling text placeholders in the
 * subsection's own XML template with project data. CreateMyInformation picks a builder by the
 * subsection's Name, parses the markup it returns into an XmlDocument and wraps the root's
 * children in a NodeBlock. The "versions" builder repeats the template once per project version,
 * substituting label, description, development set, discount rates, floor area, criteria and
 * image. The "criterialegend" builder ignores the template and lists each criterion's amount and
 * description. Any other name yields no block.
 */
using System;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcReportOutputSubSection : LcReportSubSection
    {
        public LcReportOutputSubSection()
        {
        }

        /// <summary>
        /// Reports true unconditionally for every output subsection.
        /// </summary>
        [XmlIgnore]
        public override bool HasLocalInformation { get => true; }

        public override NodeBlock? CreateMyInformation()
        {
            if (Project == null)
                return null;

            // The Content element, outer tag included, is the template for the versions builder;
            // the legend builder doesn't use it.
            var templatehtml = Content.OuterXml;

            var html = "";

            switch (Name)
            {
                case "versions":
                    html = MakeVersionsHtml(templatehtml);
                    break;
                case "criterialegend":
                    html = MakeCriteriaLegendHtml(Project.CriteriaSystem);
                    break;
            }

            // Only names other than the two handled leave html empty, since both builders return
            // at least their wrapping tags.
            if (string.IsNullOrEmpty(html))
                return null;

            XmlDocument doc = new XmlDocument();
            // LoadXml throws an XmlException when the assembled markup is not well-formed; it is
            // not caught here.
            doc.LoadXml(html);

            // The block keeps only the root's child nodes, minus any named Text, so the wrapping
            // html or div element itself is dropped.
            return new NodeBlock(doc.DocumentElement);

        }


        /// <summary>
        /// Fills %date% (short date, or empty when the project has no date), %projectlabel%,
        /// %projectowner% and a fixed page-number text into the template and wraps the result in
        /// html tags.
        /// </summary>
        private string? MakeFooterHtml(string templatehtml)
        {
            var reportdate = "";

            if (Project.Date != null)
                reportdate = Project.Date.Value.ToShortDateString();

            var html = "<html>";
            var head = templatehtml.Replace("%date%", reportdate);
            head = head.Replace("%projectlabel%", Project.Label);
            head = head.Replace("%projectowner%", Project.Owner);

            head = head.Replace("%pagenumber%", "PAGE: X / X");
            html += head;

            html += "</html>";
            return html;
        }

        private string? MakeVersionsHtml(string templatehtml)
        {
            // Output starts with the parent's escaped label as an h2 heading, followed by one
            // filled copy of the template per version.
            var html = "<html>" + string.Format("<h2>{0}</h2>", SecurityElement.Escape(Parent.Label));

            foreach (LcVersion v in Project.Versions.Children)
            {
                var vertemplate = templatehtml.Replace("%label%", SecurityElement.Escape(v.Label));

                vertemplate = vertemplate.Replace("%description%", SecurityElement.Escape(v.Description));

                vertemplate = vertemplate.Replace("%developmentset%", SecurityElement.Escape(v.DevelopmentSetName));

                // Finds the version's development set by name among the project's development sets
                // and gets its list of tuples, whose first item is shown as a year and second as a
                // percentage.
                var discountrates = ((LcDevelopmentSet)v.Project.DevelopmentSets.GetChildByName(v.DevelopmentSet)).GetDiscountRatesTuples();
                string? discountrateinfo;

                // Several rates are joined with " , ", e.g. with localized words From and Year,
                // (0, 4) and (10, 3) give "from year 0 : 4% , from year 10 : 3%"; a single rate is
                // just "4%", and an empty list makes First throw.
                if (discountrates.Count > 1)
                    discountrateinfo = string.Join(" , ", discountrates.Select(x => LcNode.Localize("From").ToLower() + " " + LcNode.Localize("Year").ToLower() + " " + x.Item1.ToString() + " : " + x.Item2.ToString() + "%").ToList());
                else
                    discountrateinfo = $"{discountrates.First().Item2}%";
                vertemplate = vertemplate.Replace("%discountrates%", discountrateinfo);

                // N0 gives thousands separators and no decimals, so 1234.6 becomes "1,235 m2"
                // under en-US; a missing area leaves the placeholder empty.
                string? floorarea = v.GrossFloorArea == null ? "" : $"{v.GrossFloorArea.Value:N0} m2";
                vertemplate = vertemplate.Replace("%grossfloorarea%", floorarea);

                var criteria = MakeCriteriaHtml(v);

                vertemplate = vertemplate.Replace("%criteria%", criteria);

                // The image data is inserted as-is only when the version has a local image;
                // otherwise the placeholder becomes empty.
                var image = v.HasLocalImage ? v.ImageData : "";

                vertemplate = vertemplate.Replace("%image%", image);

                html += vertemplate;

            }

            html += "</html>";


            return html;
        }

        private string? MakeCriteriaHtml(LcVersion ver)
        {

            // A version with no criteria node, or one without children, fills %criteria% with
            // nothing.
            if (ver.Criteria == null || ver.Criteria.Children.Count == 0)
                return "";

            var html = string.Format("<p> </p><p>{0}</p>", SecurityElement.Escape(Project.CriteriaSystem.Label));

            foreach (var c in ver.Criteria.Children)
            {
                // Each criterion's Amount is matched against the criteria system's flattened
                // nodes; no match leaves the grade label empty.
                var criterion = Project.CriteriaSystem.GetByAmount(c.Amount);
                var cname = criterion != null ? criterion.Label : "";

                html += string.Format("<p><b>{0} : {1}</b></p>", SecurityElement.Escape(c.Label), SecurityElement.Escape(cname));

                // The comment paragraph is added only when the criterion has a non-empty comment.
                if (!string.IsNullOrEmpty(c.Comment))
                    html += string.Format("<p>{0}</p>", SecurityElement.Escape(c.Comment));

            }

            html += "<p> </p>";

            return html;

        }

        /// <summary>
        /// Lists only the direct children of the given system, one paragraph each, with Amount
        /// written by its default ToString and the description escaped.
        /// </summary>
        private static string? MakeCriteriaLegendHtml(LcSystem criteriaSystem)
        {
            var html = "<div>";

            foreach (var c in criteriaSystem.Children)
                html += "<p>" + c.Amount.ToString() + " = " + SecurityElement.Escape(c.Description) + "</p>";

            html += "</div>";

            return html;

        }


    }
}
