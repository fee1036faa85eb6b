using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EnvironmentVariables {
    /// <summary>
    /// Joins fixed and variable text blocks with "_" and shortens only the variable blocks when the
    /// result exceeds the allowed length.
    /// </summary>
    public class FileNameEngine {
        private static readonly int MAX_PATH_LENGTH = 254;
        private List<AFileNameElement> allElements = new List<AFileNameElement>();
        private int maxAllowedFileNameLength = MAX_PATH_LENGTH;
        private string blockSeperator = "_";

        public FileNameEngine(string parentDirectory) {
            // The directory length is subtracted so that directory plus file name stays within
            // MAX_PATH_LENGTH.
            maxAllowedFileNameLength = string.IsNullOrEmpty(parentDirectory) ? MAX_PATH_LENGTH : MAX_PATH_LENGTH - parentDirectory.Length;
        }

        public FileNameEngine(int maxFileNameLength) {
            // The value is taken as given, with no range check.
            this.maxAllowedFileNameLength = maxFileNameLength;
        }

        /// <summary>
        /// Uses Windows MAX_PATH length 254
        /// </summary>
        public FileNameEngine() {
            maxAllowedFileNameLength = MAX_PATH_LENGTH;
        }

        public void AddFixedElement(String text) {
            // Null or empty text is ignored, so it adds no block and no separator.
            if (!string.IsNullOrEmpty(text)) {
                allElements.Add(new FixedNameElement(text));
            }
        }
        /// <summary>
        /// Adds a variable text and cuts it from the back if total length > allowed
        /// </summary>
        /// <param name="text"></param>
        public void AddVariableElement(String text, VariableCutType cutType = VariableCutType.CUT_END) {
            if (!string.IsNullOrEmpty(text)) {
                allElements.Add(new VariableNameElement(text, cutType));
            }
        }

        /// <summary>
        /// Erases all elements
        /// </summary>
        public void Reset() {
            allElements.Clear();
        }

        private class VariableNameElement : AFileNameElement {
            private VariableCutType cutType;
            private int lengthRestriction = -1;

            /// <summary>
            /// The default here is CUT_FRONT, but AddVariableElement passes its own default of
            /// CUT_END.
            /// </summary>
            public VariableNameElement(string element, VariableCutType cutType = VariableCutType.CUT_FRONT) : base(element) {
                textElement = element;
                // The restriction starts at the full length, so the block is untrimmed until
                // processFileName lowers it.
                lengthRestriction = textElement.Length;
                this.cutType = cutType;
            }

            public override string getTextBlock() {
                return FileNameEngine.autoTrim(textElement, lengthRestriction, cutType);
            }

            public void ResetLengthRestriction() {
                lengthRestriction = textElement.Length;
            }

            public void setLengthRestriction(int maxLength) {
                this.lengthRestriction = maxLength;
            }
        }

        private class FixedNameElement : AFileNameElement {

            public FixedNameElement(string textElement) : base(textElement) {
            }

            public override string getTextBlock() {
                return textElement;
            }
        }

        private abstract class AFileNameElement {
            protected string textElement;

            public abstract string getTextBlock();

            public AFileNameElement(String textElement) {
                // Each block is made a valid file name on construction. The joined name is made
                // valid again in processFileName.
                this.textElement = FileUtil.toValidFileName(textElement);
            }

            public virtual int Length {
                get {
                    return textElement.Length;
                }
            }
        }

        public String BuildPreferedFileName(String fileEndingWithDot) {
            // Restrictions from an earlier build are cleared, so every build starts from the full
            // texts.
            foreach (AFileNameElement nameElement in allElements) {
                if (nameElement is VariableNameElement) {
                    ((VariableNameElement)nameElement).ResetLengthRestriction();
                }
            }
            return processFileName(allElements, fileEndingWithDot, blockSeperator, this.maxAllowedFileNameLength);
        }

        private string processFileName(List<AFileNameElement> nameElements, String suffixWithDot, string seperator, int allowedLength) {
            String name = processFileName(nameElements, suffixWithDot, seperator);
            if (name.Length > allowedLength) {
                int charCountTooMuch = name.Length - allowedLength;
                // Elements are sorted shortest first. Short elements that cannot absorb their
                // share are cut completely, and what is left is spread over the longer ones.
                VariableNameElement[] sortedVariableNameElements = nameElements.Where(x => x is VariableNameElement).Cast<VariableNameElement>().OrderBy(x => x.Length).ToArray();
                if (sortedVariableNameElements.Length > 0) { // Reduce the length of the variable-elements.
                    try {
                        int[] varTextCutLength = new int[sortedVariableNameElements.Length];
                        // Example: 10 chars too many and variable lengths 2, 8, 20. The share is
                        // ceil(10/3)=4. The 2-char block is cut to 0, leaving 8 over 2 blocks, so
                        // the share stays 4. The 8-char block keeps 4, the 20-char block keeps 16,
                        // and 10 chars are cut in total.
                        int charCountTooMuchPerVarElement_currentPrediction = (int)Math.Ceiling(((double)charCountTooMuch) / ((double)sortedVariableNameElements.Length));
                        int charCountStillToReduce = charCountTooMuch;
                        for (int i = 0; i < varTextCutLength.Length; i++) { // Calculate varTextLengths
                            int varTextMaxLength_thisElement = charCountTooMuchPerVarElement_currentPrediction;
                            // When the block is shorter than its share, it is cut to zero and the
                            // share for the remaining blocks is recomputed.
                            if (sortedVariableNameElements[i].Length < charCountTooMuchPerVarElement_currentPrediction) { // Can not cut off the whole VariableText block => Set to another value.
                                int idcesStillToBeProcessed = (varTextCutLength.Length - (i + 1));
                                varTextMaxLength_thisElement = sortedVariableNameElements[i].Length;
                                charCountStillToReduce -= varTextMaxLength_thisElement;
                                // No unprocessed items anymore => no more needed calculations...
                                if (idcesStillToBeProcessed > 0) {
                                    // Take all remaining chars to cut and devide that number by the number of fields to be processed, taking the integer not the floating point number...
                                    charCountTooMuchPerVarElement_currentPrediction = (int)Math.Ceiling(((double)charCountStillToReduce) / ((double)idcesStillToBeProcessed));
                                }
                            }
                            else { // else, don't reduce total charCountToCutOff, as the variable text element is not reduced entirely.
                                charCountStillToReduce -= varTextMaxLength_thisElement;
                            }
                            // Rounding up can cut up to one char per remaining element more than
                            // needed.
                            sortedVariableNameElements[i].setLengthRestriction(sortedVariableNameElements[i].Length - varTextMaxLength_thisElement);
                        }
                        // Calculate the name again
                        name = processFileName(nameElements, suffixWithDot, seperator);
                    }
                    catch (Exception) {
                    }
                }
            }
            // Eventually return the calculated name, it might be 1 or 2 chars too long for Windows 256 limitation.
            return name;
        }

        private String processFileName(List<AFileNameElement> nameElements, String suffixWithDot, string seperator) {
            StringBuilder stringBuilder = new StringBuilder();
            String padding = "";
            foreach (AFileNameElement nameElement in nameElements) {
                // Empty blocks are skipped, so separators never appear doubled or at the start.
                if (!String.IsNullOrEmpty(nameElement.getTextBlock())) {
                    stringBuilder.Append(padding + nameElement.getTextBlock());
                    padding = seperator;
                }
            }
            return FileUtil.toValidFileName(stringBuilder.ToString() + suffixWithDot);
        }

        /// <summary>
        /// Returns name cut by a specified MaxLength (usually set by the file name / filepath length).
        /// Can cut off characters at the beginning or at the end of the given string. 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="maxLength"></param>
        /// <param name="cutType"></param>
        /// <returns></returns>
        public static string autoTrim(string name, int maxLength, VariableCutType cutType) {
            string currentName = name;
            if (string.IsNullOrEmpty(name)) {
                return "";
            }
            // A negative maxLength means no limit, and the name is returned unchanged.
            if (currentName.Length > maxLength && maxLength >= 0) {
                if (cutType == VariableCutType.CUT_END) {
                    currentName = currentName.Substring(0, maxLength);
                }
                else {
                    // CUT_FRONT keeps the last maxLength chars. For example, "abcdef" with 4
                    // becomes "cdef".
                    int tooManyChars = currentName.Length - maxLength;
                    currentName = currentName.Substring(tooManyChars, maxLength);
                }
            }
            return currentName;
        }

    }



}
