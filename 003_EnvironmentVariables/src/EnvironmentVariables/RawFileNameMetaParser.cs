/*
 * Reads condition, replicate number and fraction from a file name by matching it, token by token,
 * against a schema whose underscore-separated tokens hold placeholder keys. Each file-name token
 * is paired with the schema token at the same position, and only positions present in both are
 * read, so extra tokens on either side are ignored.
 */
using System;
using System.Linq;

namespace EnvironmentVariables
{
    public class RawFileNameMetaParser
    {
        
        private string schema = "";

        public RawFileNameMetaParser(string schema)
        {
            this.schema = schema;
        }
        /// <summary>
        /// Each schema token is tested for these keys in the order condition, replicate, fraction,
        /// so a token holding more than one key is read for the first only.
        /// </summary>
        public static readonly string SAMPLEKEY = "[CONDITION]";
        public static readonly string REPLICATEKEY = "[REPLICATENR]";
        public static readonly string FRACTIONKEY = "[FRACTION]";



        public bool TryParseFileNamePattern(string fileName, out string sampleID, out int replicateNr, out string fraction)
        {
            string[] schemaTokens = schema.Split('_');
            string[] tokens = fileName.Split('_');

            bool parsingSuccessful = true;
            sampleID = "";
            replicateNr = 0;
            fraction = "NA";
            // Keys at positions past the shorter token list are not checked and keep their
            // defaults: empty condition, replicate 0, fraction NA.
            for (int i = 0; i < Math.Min(tokens.Length, schemaTokens.Length); i++)
            {
                //Condition
                if (schemaTokens[i].Contains(SAMPLEKEY))
                {
                    sampleID = extractValue(tokens[i], schemaTokens[i], SAMPLEKEY);
                    // A failed key stays failed; a later successful key does not hide it.
                    parsingSuccessful &= !String.IsNullOrEmpty(sampleID);
                }

                //replicateNr
                else if (schemaTokens[i].Contains(REPLICATEKEY))
                {
                    // Fails when the token has no digit or when its digits overflow an int.
                    parsingSuccessful &= extractInteger(tokens[i], schemaTokens[i], REPLICATEKEY, out replicateNr);
                }

                //fraction
                else if (schemaTokens[i].Contains(FRACTIONKEY))
                {
                    // Fraction is not checked, so an empty value does not fail the parse.
                    fraction = extractValue(tokens[i], schemaTokens[i], FRACTIONKEY);
                }
            }

            return parsingSuccessful;
        }

        /// <summary>
        /// For schema token R[REPLICATENR]x and file token R12x, pre is R, post is x and the value
        /// is 12; a file token lacking the pre or post text is returned with that side untouched.
        /// </summary>
        private string extractValue(string subString, string schemaSub, string keyword)
        {
            // The text around the key in the schema token is removed from the ends of the file
            // token only, so the same characters inside the value stay.
            string pre = schemaSub.Substring(0, schemaSub.IndexOf(keyword));
            int postIndex = schemaSub.LastIndexOf(keyword) + keyword.Length;
            string post = schemaSub.Substring(postIndex, schemaSub.Length - postIndex);
            if (!String.IsNullOrEmpty(pre) && subString.StartsWith(pre, StringComparison.Ordinal)) subString = subString.Substring(pre.Length);
            if (!String.IsNullOrEmpty(post) && subString.EndsWith(post, StringComparison.Ordinal)) subString = subString.Substring(0, subString.Length - post.Length);
            return subString;
        }

        /// <summary>
        /// Keeps the first run of ASCII digits in the extracted value, skipping leading non-digits
        /// and stopping at the first non-digit after a digit: rep12b4 gives 12.
        /// </summary>
        private bool extractInteger(string subString, string schemaSub, string keyword, out int value)
        {
            string replicateNrStr = extractValue(subString, schemaSub, keyword);
            string numberCandidate = "";
            bool foundNumberChar = false;
            for (int i = 0; i < replicateNrStr.Length; i++)
            {
                // Subtracting 48, the code of '0', maps the characters '0' to '9' onto 0 to 9; any
                // other character falls outside that range.
                int digit = replicateNrStr[i] - 48;
                bool validDigit = digit >= 0 && digit <= 9;
                foundNumberChar |= validDigit;
                if (validDigit)
                {
                    numberCandidate += replicateNrStr[i];
                }
                else if (!validDigit && foundNumberChar)
                {
                    break;
                }                
            }
            // An empty candidate makes TryParse fail and set value to 0.
            return int.TryParse(numberCandidate, out value);
        }
    }
}
