/*
 * Turns sequences of postings records into delimited text, with one overload per record type. Each
 * overload reads the type's public properties once by reflection and writes their names as the
 * header line. It then writes one line per record, with the values in that same property order, so
 * each field lines up with its header.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LcModel
{
	public static partial class LcPostingsUtils
	{
		public static string ConvertToCsv(IEnumerable<LcAreaPostings> postings, string delimiter)
		{
			// Init
			StringBuilder csv = new();
			// The same array drives the header and every row; the column order is whatever
			// reflection returns, so adding or renaming a property changes the layout.
			PropertyInfo[] properties = typeof(LcAreaPostings).GetProperties();

			// Header Line
			csv.AppendLine(string.Join(delimiter, properties.Select(p => p.Name)));

			// Value lines
			foreach (LcAreaPostings item in postings)
			{
				// string.Join writes each value as its ToString text and a null value as an empty
				// field, without quoting.
				csv.AppendLine(string.Join(
					delimiter,
					properties.Select(p => p.GetValue(item, null)))
				);
			}

			// An empty input still yields the header line.
			return csv.ToString();
		}

		public static string ConvertToCsv(IEnumerable<LcRowPostings> postings, string delimiter)
		{
			// Init
			StringBuilder csv = new();
			PropertyInfo[] properties = typeof(LcRowPostings).GetProperties();

			// Header Line
			csv.AppendLine(string.Join(delimiter, properties.Select(p => p.Name)));

			// Value lines
			foreach (LcRowPostings item in postings)
			{
				csv.AppendLine(string.Join(
					delimiter,
					properties.Select(p => p.GetValue(item, null)))
				);
			}

			return csv.ToString();
		}

		public static string ConvertToCsv(IEnumerable<LccPostings> postings, string delimiter)
		{
			// Init
			StringBuilder csv = new();
			// AlternationIndex is left out of both header and rows; this filter is a deferred
			// query, so it runs again for the header and for every row.
			IEnumerable<PropertyInfo> properties = typeof(LccPostings)
				.GetProperties()
				.Where(p => p.Name != "AlternationIndex");

			// Header Line
			csv.AppendLine(string.Join(delimiter, properties.Select(p => p.Name)));

			// Value lines
			foreach (LccPostings item in postings)
			{
				csv.AppendLine(string.Join(
					delimiter,
					properties.Select(p => p.GetValue(item, null)))
				);
			}

			return csv.ToString();
		}

		public static string ConvertToCsv(IEnumerable<LcaPostings> postings, string delimiter)
		{
			// Init
			StringBuilder csv = new();
			PropertyInfo[] properties = typeof(LcaPostings).GetProperties();

			// Header Line
			csv.AppendLine(string.Join(delimiter, properties.Select(p => p.Name)));

			// Value lines
			foreach (LcaPostings item in postings)
			{
				csv.AppendLine(string.Join(
					delimiter,
					properties.Select(p => p.GetValue(item, null)))
				);
			}

			return csv.ToString();
		}
	}
}
