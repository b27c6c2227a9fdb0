/*
 * Holds life-cycle stage amounts as decimal records that XmlSerializer writes as attributes. Named
 * and coded variants are built by copying a base record, and a separate record holds optional
 * per-area values. Sum is derived from the stage fields on every read rather than stored.
 */
using System.Xml.Serialization;

namespace LcModel
{
    public record LcaPostings
    {
        /// <summary>
        /// Parameterless constructors let XmlSerializer create instances before it fills the init
        /// properties.
        /// </summary>
        public LcaPostings() { }

        /// <summary>
        /// A4 and A5 are not parameters here, so they stay 0 unless they are set in an object
        /// initializer.
        /// </summary>
        public LcaPostings(
            decimal A1_3,
            decimal B2,
            decimal B4,
            decimal B6,
            decimal B7,
            decimal C1,
            decimal C2,
            decimal C3,
            decimal C4,
            decimal D)
        {
            this.A1_3 = A1_3;
            this.B2 = B2;
            this.B4 = B4;
            this.B6 = B6;
            this.B7 = B7;
            this.C1 = C1;
            this.C2 = C2;
            this.C3 = C3;
            this.C4 = C4;
            this.D = D;
        }

        [XmlAttribute("a1_3")]
        public decimal A1_3 { get; init; }

        [XmlAttribute("a4")]
        public decimal A4 { get; init; }

        [XmlAttribute("a5")]
        public decimal A5 { get; init; }

        [XmlAttribute("b2")]
        public decimal B2 { get; init; }

        [XmlAttribute("b4")]
        public decimal B4 { get; init; }

        [XmlAttribute("b6")]
        public decimal B6 { get; init; }

        [XmlAttribute("b7")]
        public decimal B7 { get; init; }

        [XmlAttribute("c1")]
        public decimal C1 { get; init; }

        [XmlAttribute("c2")]
        public decimal C2 { get; init; }

        [XmlAttribute("c3")]
        public decimal C3 { get; init; }

        [XmlAttribute("c4")]
        public decimal C4 { get; init; }

        [XmlAttribute("d")]
        public decimal D { get; init; }

        /// <summary>
        /// The getter adds ten fields but not A4 or A5; for example, A1_3 = 10, B2 = 2, A4 = 5 and
        /// D = -3 give 9. The empty setter makes the property read/write so XmlSerializer emits it,
        /// and any sum read back from XML is discarded and recomputed.
        /// </summary>
        [XmlAttribute("sum")]
        public decimal Sum
        {
            get => A1_3 + B2 + B4 + B6 + B7 + C1 + C2 + C3 + C4 + D;
            set { }
        }
    }

    public record LcaPostingsWithName : LcaPostings
    {
        public LcaPostingsWithName() : base() { }

        /// <summary>
        /// Runs the parameterless base constructor, then copies all twelve stage fields, including
        /// A4 and A5, so Sum matches the source record.
        /// </summary>
        public LcaPostingsWithName(string name, LcaPostings posting)
        {
            Name = name;

            A1_3 = posting.A1_3;
            A4 = posting.A4;
            A5 = posting.A5;
            B2 = posting.B2;
            B4 = posting.B4;
            B6 = posting.B6;
            B7 = posting.B7;
            C1 = posting.C1;
            C2 = posting.C2;
            C3 = posting.C3;
            C4 = posting.C4;
            D = posting.D;
        }

        [XmlAttribute("name")]
        public string Name { get; init; }
    }

    public record LcaPostingsWithNameAndCode : LcaPostingsWithName
    {
        public LcaPostingsWithNameAndCode() : base() { }

        /// <summary>
        /// Does the same copy as the named constructor, with Code added.
        /// </summary>
        public LcaPostingsWithNameAndCode(string name, string code, LcaPostings posting)
        {
            Name = name;
            Code = code;

            A1_3 = posting.A1_3;
            A4 = posting.A4;
            A5 = posting.A5;
            B2 = posting.B2;
            B4 = posting.B4;
            B6 = posting.B6;
            B7 = posting.B7;
            C1 = posting.C1;
            C2 = posting.C2;
            C3 = posting.C3;
            C4 = posting.C4;
            D = posting.D;
        }

        [XmlAttribute("code")]
        public string Code { get; init; }
    }

    public record LcAreaPostings
    {
        public LcAreaPostings() { }

        [XmlAttribute("name")]
        public string Name { get; init; }

        /// <summary>
        /// These values are nullable, so a missing value can be told apart from zero.
        /// </summary>
        [XmlAttribute("area")]
        public decimal? Area { get; init; }

        [XmlAttribute("netpresentvalueperm2")]
        public decimal? NetPresentValuePerM2 { get; init; }

        [XmlAttribute("annuityvalueperm2")]
        public decimal? AnnuityValuePerM2 { get; init; }

        [XmlAttribute("gwpperm2peryear")]
        public decimal? GwpPerM2PerYear { get; init; }
    }
}
