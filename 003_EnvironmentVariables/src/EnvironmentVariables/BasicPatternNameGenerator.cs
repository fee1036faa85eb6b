/*
 * Builds folder names from patterns in which '$' separates pieces. A piece in square brackets is a
 * token, replaced by a date or time part, the user or machine name, a software version or an
 * experiment name; any other piece is copied as text. Unknown tokens become empty, and the joined
 * text goes through FileUtil.toValidFolderName. ToNewNamePattern turns older bracket-only patterns
 * into this form, and BuildPatternString assembles one from pieces.
 */
using System;
using System.Linq;
using System.Text;

namespace EnvironmentVariables
{
    public class BasicPatternNameGenerator
    {
        public static readonly String YEAR_TOKEN = "[YEAR]";
        public static readonly String MONTH_TOKEN = "[MONTH]";
        public static readonly String DAY_TOKEN = "[DAY]";
        public static readonly String HOUR_TOKEN = "[HOUR]";
        public static readonly String MINUTE_TOKEN = "[MINUTE]";
        public static readonly String SECOND_TOKEN = "[SECOND]";
        public static readonly String USER_TOKEN = "[USER]";
        public static readonly String MACHINE_TOKEN = "[MACHINE]";
        public static readonly String SNVERSION_TOKEN = "[SOFTWARE-VERSION]";
        public static readonly String EXPERIMENTNAME_TOKEN = "[EXPERIMENT-NAME]";

        public static String BuildNameForExperimentOutputFolder(String expName, String softwareVersion, String pattern)
        {
            // Each token reads the clock again, so tokens can straddle a second or day boundary.
            StringBuilder sb = new StringBuilder();
            // "$[EXPERIMENT-NAME]$_on_$[MACHINE]$" with expName "Exp1" splits into "",
            // "[EXPERIMENT-NAME]", "_on_", "[MACHINE]", "" and joins to "Exp1_on_" plus the
            // machine name. Empty pieces from leading, trailing or doubled '$' add nothing.
            String[] tokens = pattern.Split('$');

            foreach (String token in tokens)
            {
                if (!String.IsNullOrEmpty(token))
                {
                    // Only a whole piece counts as a token: "[YEAR]x" does not end with ']' and is
                    // kept literally.
                    if (token.StartsWith("[") && token.EndsWith("]"))
                    {
                        String value = "";
                        // A known token in other letter case, such as "[year]", fails the exact
                        // Equals and is dropped as unknown.
                        if (!TryGetValueForToken(token, expName, softwareVersion, out value))
                        {
                            value = "";
                        }
                        sb.Append(value);
                    }
                    else
                    {
                        sb.Append(token);
                    }
                }

            }
            return FileUtil.toValidFolderName(sb.ToString());
        }

        /// <summary>
        /// Returns false with an empty value for anything that does not exactly match one of the
        /// ten token constants. A null name or version gives an empty value with true.
        /// </summary>
        public static bool TryGetValueForToken(string token, string expName, string softwareVersion, out string value)
        {
            DateTime now = getCurrentDate();
            if (token.Equals(YEAR_TOKEN))
            {
                value = "" + now.Year;
                return true;
            }
            if (token.Equals(MONTH_TOKEN))
            {
                value = Util.fillString("" + now.Month, 2, "0");
                return true;
            }

            if (token.Equals(DAY_TOKEN))
            {
                value = Util.fillString("" + now.Day, 2, "0");
                return true;
            }
            if (token.Equals(HOUR_TOKEN))
            {
                value = Util.fillString("" + now.Hour, 2, "0");
                return true;
            }

            if (token.Equals(MINUTE_TOKEN))
            {
                value = Util.fillString("" + now.Minute, 2, "0");
                return true;
            }

            if (token.Equals(SECOND_TOKEN))
            {
                value = Util.fillString("" + now.Second, 2, "0");
                return true;
            }

            if (token.Equals(USER_TOKEN))
            {
                value = System.Environment.UserName;
                return true;
            }

            if (token.Equals(MACHINE_TOKEN))
            {
                value = System.Environment.MachineName;
                return true;
            }

            if (token.Equals(SNVERSION_TOKEN))
            {
                value = softwareVersion == null ? "" : softwareVersion;
                return true;
            }

            if (token.Equals(EXPERIMENTNAME_TOKEN))
            {
                value = expName == null ? "" : expName;
                return true;
            }

            value = "";
            return false;
        }


        /// <summary>
        /// Wrapping every bracket in '$' runs first, so the separators that the [DATE] and [TIME]
        /// expansions bring are not wrapped again. "[DATE]_[EXPNAME]" becomes
        /// "$[YEAR]$[MONTH]$[DAY]$_$[EXPERIMENT-NAME]$", and the last step merges the "$$" left
        /// between adjacent tokens, as in "[A][B]" to "$[A]$[B]$".
        /// </summary>
        public static String ToNewNamePattern(String oldNamePattern)
        {
            oldNamePattern = oldNamePattern.Replace("[", "$[");
            oldNamePattern = oldNamePattern.Replace("]", "]$");
            oldNamePattern = oldNamePattern.Replace("[DATE]", YEAR_TOKEN + "$" + MONTH_TOKEN + "$" + DAY_TOKEN);
            oldNamePattern = oldNamePattern.Replace("[TIME]", HOUR_TOKEN + "$" + MINUTE_TOKEN + "$" + SECOND_TOKEN);
            oldNamePattern = oldNamePattern.Replace("[EXPNAME]", EXPERIMENTNAME_TOKEN);
            oldNamePattern = oldNamePattern.Replace("$$", "$");
            return oldNamePattern;
        }

        public static DateTime getCurrentDate()
        {
            return System.DateTime.Now;
        }

        /// <summary>
        /// Puts '$' before each piece and one at the end: ("A","B") gives "$A$B$", and no pieces
        /// give "$".
        /// </summary>
        public static String BuildPatternString(params String[] token)
        {
            String seperator = "$";
            StringBuilder sb = new StringBuilder();
            foreach (String tok in token)
            {
                sb.Append(seperator);
                sb.Append(tok);
            }
            sb.Append(seperator);
            return sb.ToString();
        }

        /// <summary>
        /// Returns a new array on each call.
        /// </summary>
        public static string[] GetAllOutputFolderToken()
        {
            return new string[]{YEAR_TOKEN,MONTH_TOKEN,DAY_TOKEN,HOUR_TOKEN,MINUTE_TOKEN,SECOND_TOKEN,USER_TOKEN,MACHINE_TOKEN,SNVERSION_TOKEN,EXPERIMENTNAME_TOKEN};
        }
    }
}
