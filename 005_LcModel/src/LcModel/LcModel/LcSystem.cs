/*
 * Classification system node of type "system" offering case-insensitive lookups of its nodes by
 * code prefix or exact code, and a lookup by amount.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LcModel
{
    public class LcSystem : LcNode
    {
        public override string Type { get => "system"; }
        /// <summary>
        /// Collects names of direct children whose lowercased code is a prefix of the given code,
        /// e.g. "21.3" matches children coded "2" and "21" but not "213"; null or empty input gives
        /// null, not an empty list.
        /// </summary>
        public List<string> ResolveCodeNames(string? code)
        {
            if (string.IsNullOrEmpty(code))
                return null;

            code = code.ToLower();

            var names = new List<string>();

            foreach (var c in Children)
            {
                var ccode = c.Code?.ToLower();

                if (ccode != null && code.StartsWith(ccode))
                    names.Add(c.Name);
            }

            return names;

        }

        /// <summary>
        /// Scans Flats in order and returns the first node whose Amount equals the argument; a null
        /// argument matches the first node without an amount.
        /// </summary>
        public LcNode? GetByAmount(decimal? amount)
        {
            foreach (var n in Flats)
            {
                if (n.Amount == amount)
                    return n;
            }

            return null;

        }
        /// <summary>
        /// Compares lowercased codes, so nodes without a code never match and a null argument
        /// throws.
        /// </summary>
        public LcNode? GetByCode(string code)
        {
            foreach (var n in Flats)
            {
                if (n.Code?.ToLower() == code.ToLower())
                    return n;
            }

            return null;

        }

        public LcSystem()
        {
        }

        public override void SummCalculatations(LcResultValues destination)
        {
        
        }

    }
}
