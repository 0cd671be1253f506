/*
 * Splits a FileMaker calculation string into typed components whose texts, joined in order,
 * reproduce the input character for character. tokenizeFirstPass walks the characters once with a
 * small state machine that cuts out quoted strings, line and block comments and "${ ... }"
 * references, and hands each run of plain code between them to streamParseFMPCalcLogical. That
 * second splitter cuts code at single-character operators, marks pieces containing "::" as field
 * references, then retypes the other pieces as numbers, standard functions or missing-element
 * markers using lists from FMC_FileMakerSpecificLogicData. streamParseFMPCalc is the entry point,
 * and TestGrossParser runs it over sample inputs and logs the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace FMComparison_Core
{
    /// <summary>
    /// One piece of a parsed calculation: the exact source text it covers plus its category. type
    /// is set when the piece is created and may be overwritten later by the recategorizing passes,
    /// which change the object in place.
    /// </summary>
    public class FMC_ParsedCalcComponent
    {
        /// <summary>
        /// Holds the raw characters with surrounding spaces, quotes and comment markers kept, so
        /// joining all texts rebuilds the input.
        /// </summary>
        public string text;
        public FMC_CalcComponentType type;
    }

    /// <summary>
    /// Each parse creates its own reader, writer and result list; the three lists below are filled
    /// at construction and only read afterwards.
    /// </summary>
    public class FMC_CalcStringCommentParser
    {
        private const char V = '\0';

        /// <summary>
        /// Names checked against the trimmed text of a Logical piece; an exact, case-sensitive
        /// match makes it a StandardFunction.
        /// </summary>
        private List<string> fileMakerStandardCalcFuncs = FMC_FileMakerSpecificLogicData.fmpStandardCalculationFunctionsArray();
        /// <summary>
        /// Digits are kept as one-character strings so the first character of a piece, taken with
        /// Substring, can be looked up directly.
        /// </summary>
        private List<string> numberList = new List<string> { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" };
        /// <summary>
        /// Flattens every value list of languageCodeDictionary into one list, so a piece matches if
        /// its text equals any entry under any key.
        /// </summary>
        private List<string> languageSpecificCodesForMissingElements = FMC_FileMakerSpecificLogicData.languageCodeDictionary.Values.SelectMany(x => x).ToList();

        /// <summary>
        /// Diagnostic routine: parses each sample, logs every component as "|Type: text|", and
        /// checks that joining the texts gives back the sample. A second loop times parsing of the
        /// same samples; its MATCH! log writes run inside the stopwatch and count toward the
        /// reported time.
        /// </summary>
        public void TestGrossParser()
        {
            List<string> testStrings = new List<string>
            {
                "Sam Carter",
                "Alex \"Sam\" Carter",
                "\"Alex Sam\" Carter",
                "Alex \"Sam Carter\"",
                "\"Alex\"\"Sam\"\"Carter\"",
                "\"Alex\" \"Sam\" \"Carter\"",
                "Sam ${ Reference::Literal } Carter",
                "${ Reference::Literal } Sam Carter",
                "Sam Carter ${ Reference::Literal }",
                "Sam ${ Reference::Literal1 }${ Reference::Literal2 } Carter",
                "${ Reference::Literal }Sam ${ Reference::Literal1 }${ Reference::Literal2 } Carter${ Reference::Literal }",
                "Sam /* This is a comment*/ Carter",
                "/*Sam*/ /* This is a comment */ Carter",
                "Sam /* This is a comment */ /*Carter*/",
                "/*Sam*/ /* This is a comment */ /*Carter*/",
                "Sam /** This is a comment **/ Carter",
                "// This is a comment",
                "Sam // This is a comment",
                "//Sam // This is a comment",
                "Sam\n// This is a comment \nCarter",
                "/// This is a comment",
                "//// This is a comment",
                "///// This is a comment",
                "COMBO - COMBO - COMBO - COMBO - COMBO - COMBO - COMBO - COMBO - COMBO",
                "My name is \"Sam Carter\" // This is where I say my name... ",
                "My name is \"Sam Carter\" /* This is where I say my name... */",
                "GetFieldName(${toRef::FieldRef}) & \"Carter\"",
                "GetFieldName( toRef::FieldRef ) & \"Carter\"",
                "GetFieldName( FieldRef ) & \"Carter\"",
                "1 + GetFieldName( FieldRef ) & \"Carter\"",
                "1+GetFieldName(FieldRef)&\"Carter\"",
                "Count ( Posts::<Field Missing> )",
            };

            testStrings.ForEach(obj =>
            {
                var results = streamParseFMPCalc(obj);
                FMC_Log.WriteLine("––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––");
                FMC_Log.WriteLine(obj);
                FMC_Log.WriteLine("––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––");
                results.ForEach(inner =>
                {
                    FMC_Log.WriteLine("|" + Enum.GetName(typeof(FMC_CalcComponentType), inner.type) + ": " + inner.text + "|");
                    FMC_Log.WriteLine("––––––––––––––––––––");
                });
                // Round-trip check: nothing may be dropped or duplicated, so the concatenation
                // must equal the input exactly, spaces and newlines included.
                var checkString = String.Join("", results.ConvertAll(inner => inner.text));
                if (checkString == obj)
                {
                    FMC_Log.WriteLine("MATCH!");
                }
                else
                {
                    FMC_Log.WriteLine("•••••••••••••• SPLIT DID NOT MATCH ORIGINAL, CHARACTER FOR CHARACTER ••••••••••••••");
                    FMC_Log.WriteLine("––––––––––––––––––––");
                    FMC_Log.WriteLine(obj);
                    FMC_Log.WriteLine("––––––––––––––––––––");
                    FMC_Log.WriteLine(checkString);
                    FMC_Log.WriteLine("––––––––––––––––––––");
                }
                FMC_Log.WriteLine("");
                FMC_Log.WriteLine("");
            });

            // test speed
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            testStrings.ForEach(obj =>
            {
                var results = streamParseFMPCalc(obj);
                results.ForEach(inner =>
                {
                });
                if (String.Join("", results.ConvertAll(inner => inner.text)) == obj)
                {
                    FMC_Log.WriteLine("MATCH!");
                }
            });
            stopWatch.Stop();
            // Get the elapsed time as a TimeSpan value.
            var ts = stopWatch.Elapsed;
            FMC_Log.WriteLine($"run time was {ts}");
        }

        /// <summary>
        /// Entry point. Runs tokenizeFirstPass, then sends any piece still typed Logical through
        /// streamParseFMPCalcLogical again and splices its pieces in at the same position, keeping
        /// order. Other pieces are copied as they are. Empty input yields an empty list.
        /// </summary>
        public List<FMC_ParsedCalcComponent> streamParseFMPCalc(string text)
        {
            var toSplitUp = tokenizeFirstPass(text);
            var rtnList = new List<FMC_ParsedCalcComponent>();

            foreach (var item in toSplitUp)
            {
                if (item.type == FMC_CalcComponentType.Logical)
                {
                    // Logical pieces here already come from the second pass and contain no
                    // operator characters, so splitting them again keeps their text whole and
                    // reruns the retyping.
                    var morePieces = streamParseFMPCalcLogical(item.text);
                    rtnList.AddRange(morePieces);
                }
                else
                {
                    rtnList.Add(item);
                }
            }

            return rtnList;
        }

        /// <summary>
        /// First pass. Characters are copied into writer, which holds the piece being built; when a
        /// string, comment or reference opens, the code collected so far goes to
        /// streamParseFMPCalcLogical, and when one closes it is emitted as its own component. A '/'
        /// or '*' that may start or end a comment is held back in lastChar for one character and
        /// written before the next character if no marker forms.
        /// </summary>
        public List<FMC_ParsedCalcComponent> tokenizeFirstPass(string text)
        {
            // Reads the string back through a MemoryStream one char at a time; Peek returns -1 at
            // the end, which ends the loop.
            var reader = new StreamReader(GenerateStreamFromString(text));
            // '\0' means no character is held back; any other value is a pending '/' or '*'.
            char lastChar = '\0';
            // None is plain code; InString, InCommentLine, InCommentBlock and InReferenceLiteral
            // each last until their closing character.
            var state = FMC_StreamParseStates.None;
            var writer = new StringWriter();
            string strText = "";
            var parseResults = new List<FMC_ParsedCalcComponent>();

            while (reader.Peek() >= 0)
            {
                char ch = (char)reader.Read();

                switch (ch)
                {
                    // A '}' closes a reference only in InReferenceLiteral; elsewhere it is text
                    // here and becomes an Operator in the second pass.
                    case '}':
                        if (state == FMC_StreamParseStates.InReferenceLiteral)
                        {
                            writer.Write(ch);
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                int textLength = strText.Length;
                                // Splits "${ Reference::Literal }" (23 chars) into "${", the
                                // 20-char inner " Reference::Literal " with its spaces, and "}".
                                // The writer holds at least "${}" here, so "${}" gives an empty
                                // inner piece and the substrings stay in range.
                                var startDelim = strText.Substring(0, 2);
                                var endDelim = strText.Substring(textLength - 1, 1);
                                var innerValue = strText.Substring(2, textLength - 3);
                                parseResults.Add(new FMC_ParsedCalcComponent { text = startDelim, type = FMC_CalcComponentType.ReferenceLiteral });
                                parseResults.Add(new FMC_ParsedCalcComponent { text = innerValue, type = FMC_CalcComponentType.FieldReference });
                                parseResults.Add(new FMC_ParsedCalcComponent { text = endDelim, type = FMC_CalcComponentType.ReferenceLiteral });
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.None;
                        }
                        else
                        {
                            // Flush a held '/' or '*' first so it stays in front of this
                            // character.
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    case '$':
                        // A '$' followed by '{' starts a reference only outside strings and
                        // comments; any other '$' ("$local", "$$global") is code. The reference
                        // state then lasts until the next '}', so inside "${ ... }" quotes and
                        // comment markers are taken as text.
                        if (state == FMC_StreamParseStates.None && reader.Peek() == '{')
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                var logicalParseResults = streamParseFMPCalcLogical(strText);
                                parseResults.AddRange(logicalParseResults);
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.InReferenceLiteral;
                            writer.Write(ch);
                        }
                        else
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    case '"':
                        // An opening quote flushes the pending code, then collects the string with
                        // both quotes. The next '"' closes it, so "\"Alex\"\"Sam\"\"Carter\""
                        // gives three String pieces. Inside comments and references a quote is
                        // plain text.
                        if (state == FMC_StreamParseStates.InString)
                        {
                            writer.Write(ch);
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.String });
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.None;
                        }
                        else if (state == FMC_StreamParseStates.None)
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                var logicalParseResults = streamParseFMPCalcLogical(strText);
                                parseResults.AddRange(logicalParseResults);
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.InString;
                            writer.Write(ch);
                        }
                        else
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    // A line comment ends at the first '\r' or '\n', which is kept in the comment;
                    // with "\r\n" only the '\r' goes to the comment and the '\n' starts the
                    // following code. Outside a line comment newlines are text.
                    case '\n':
                    case '\r':
                        if (state == FMC_StreamParseStates.InCommentLine)
                        {
                            writer.Write(ch);
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.CommentLine });
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.None;
                        }
                        else
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    case '*':
                        if (state == FMC_StreamParseStates.None && lastChar == '/')
                        {
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                var logicalParseResults = streamParseFMPCalcLogical(strText);
                                parseResults.AddRange(logicalParseResults);
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.InCommentBlock;
                            writer.Write("/*");
                            lastChar = '\0';
                        }
                        else if (state == FMC_StreamParseStates.None || state == FMC_StreamParseStates.InCommentBlock)
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = ch;
                        }
                        else
                        {
                            // In strings, line comments and references '*' has no meaning and is
                            // written at once.
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    case '/':
                        // Inside a line comment every further '/' is text, so "///// This is a
                        // comment" stays one CommentLine.
                        if (state == FMC_StreamParseStates.InCommentLine)
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        else if (state == FMC_StreamParseStates.InCommentBlock && lastChar == '*')
                        {
                            writer.Write("*/");
                            lastChar = '\0';
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.CommentBlock });
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.None;
                        }
                        else if (state == FMC_StreamParseStates.None && lastChar == '/')
                        {
                            // Two '/' in code start a line comment. The first was only held, so
                            // the code before it is flushed without it and "//" is written as the
                            // marker.
                            strText = writer.ToString();
                            if (strText != "")
                            {
                                var logicalParseResults = streamParseFMPCalcLogical(strText);
                                parseResults.AddRange(logicalParseResults);
                            }
                            writer = new StringWriter();
                            state = FMC_StreamParseStates.InCommentLine;
                            writer.Write("//");
                            lastChar = '\0';
                        }
                        else if (state == FMC_StreamParseStates.None && lastChar == '\0')
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            // A lone '/' in code is held, since the next character decides whether
                            // it starts a comment or stays a division operator.
                            lastChar = ch;
                        }
                        else
                        {
                            if (lastChar != '\0')
                            {
                                writer.Write(lastChar);
                            }
                            lastChar = '\0';
                            writer.Write(ch);
                        }
                        break;
                    // Every other character, including the '{' after "$", is copied to the current
                    // piece after any held one.
                    default:
                        if (lastChar != '\0')
                        {
                            writer.Write(lastChar);
                        }
                        lastChar = '\0';
                        writer.Write(ch);
                        break;
                }
            }

            // Write Remaining Buffer to Token
            if (lastChar != '\0')
            {
                // At the end of input the held character is written so it is not lost.
                writer.Write(lastChar);
            }
            strText = writer.ToString();
            if (strText != "")
            {
                // The open piece is emitted by state: an unclosed string or comment keeps its
                // type, while plain code and an unclosed "${" reference go to the second pass.
                if (state == FMC_StreamParseStates.InCommentLine)
                {
                    parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.CommentLine });
                }
                else if (state == FMC_StreamParseStates.InCommentBlock)
                {
                    parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.CommentBlock });
                }
                else if (state == FMC_StreamParseStates.InString)
                {
                    parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.String });
                }
                else
                {
                    var logicalParseResults = streamParseFMPCalcLogical(strText);
                    parseResults.AddRange(logicalParseResults);
                }
            }

            return parseResults;
        }

        /// <summary>
        /// Second pass over code with no strings or comments. Each operator character becomes its
        /// own one-character Operator piece; the text between operators, spaces included, becomes
        /// one piece. "1+GetFieldName(FieldRef)" gives "1", "+", "GetFieldName", "(", "FieldRef",
        /// ")", and retyping then makes "1" a NumericConstant. Input without operators comes back
        /// as a single piece.
        /// </summary>
        List<FMC_ParsedCalcComponent> streamParseFMPCalcLogical(string text)
        {
            var parseResults = new List<FMC_ParsedCalcComponent>();

            var reader = new StreamReader(GenerateStreamFromString(text));
            char lastChar = '\0';
            var writer = new StringWriter();
            string strText = "";

            while (reader.Peek() >= 0)
            {
                char ch = (char)reader.Read();

                // ':' and '$' are not operators, so "Posts::Name" and "$var" stay whole; spaces
                // are not separators either.
                switch (ch)
                {
                    // Operators
                    case '&':
                    case '(':
                    case ')':
                    case '*':
                    case '+':
                    case ',':
                    case '-':
                    case '/':
                    case ';':
                    case '<':
                    case '=':
                    case '>':
                    case '[':
                    case '\\':
                    case ']':
                    case '^':
                    case '{':
                    case '}':
                    case '≠':
                    case '≤':
                    case '≥':
                        // write the preceeding logical phrase
                        strText = writer.ToString();
                        // Text before an operator is emitted first, keeping source order; for
                        // consecutive operators such as ")&" nothing is emitted between them
                        // because writer is empty.
                        if (strText != "")
                        {
                            // Any piece with "::" is taken as a table-qualified field reference,
                            // the final piece after the last operator too.
                            if (strText.Contains("::"))
                            {
                                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.FieldReference });
                            }
                            else
                            {
                                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.Logical });
                            }
                        }
                        strText = ch.ToString();
                        parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = FMC_CalcComponentType.Operator });
                        writer = new StringWriter();
                        break;
                    default:
                        if (lastChar != '\0')
                        {
                            writer.Write(lastChar);
                        }
                        lastChar = '\0';
                        writer.Write(ch);
                        break;
                }
            }

            strText = writer.ToString();
            if (strText != "")
            {
                parseResults.Add(new FMC_ParsedCalcComponent { text = strText, type = strText.Contains("::") ? FMC_CalcComponentType.FieldReference : FMC_CalcComponentType.Logical });
            }

            // Words are retyped before phrases, so a missing-element match overrides a
            // NumericConstant or StandardFunction type given here.
            RecategorizeLogicalWords(parseResults);
            RecategorizeLogicalPhrases(parseResults);

            return parseResults;
        }

        /// <summary>
        /// Retypes Logical pieces only; the text is trimmed for the checks but the piece keeps its
        /// spaces. A piece starting with a digit becomes NumericConstant, e.g. "1 " or "10abc"; a
        /// name found in the function list then becomes StandardFunction, which wins because it is
        /// checked second. Whitespace-only pieces such as " " stay Logical.
        /// </summary>
        void RecategorizeLogicalWords(List<FMC_ParsedCalcComponent> list)
        {
            foreach(var item in list)
            {
                if (item.type == FMC_CalcComponentType.Logical)
                {
                    var wordToRecategorize = item.text.Trim();
                    if (wordToRecategorize.Length > 0)
                    {
                        var firstLetter = wordToRecategorize.Substring(0, 1);
                        if (numberList.Contains(firstLetter))
                        {
                            item.type = FMC_CalcComponentType.NumericConstant;
                        }
                        if (fileMakerStandardCalcFuncs.Contains(wordToRecategorize))
                        {
                            item.type = FMC_CalcComponentType.StandardFunction;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares every piece, whatever its current type, by its exact untrimmed text against the
        /// missing-element list and retypes matches ReferenceBrokenSomething. In "Count (
        /// Posts::&lt;Field Missing&gt; )" the '&lt;' and '&gt;' are operators, so the text between
        /// them arrives as its own piece for this lookup.
        /// </summary>
        void RecategorizeLogicalPhrases(List<FMC_ParsedCalcComponent> list)
        {
            for(int ix = 0; ix < list.Count; ix++)
            {
                var token = list[ix];
                if (languageSpecificCodesForMissingElements.Contains(token.text))
                {
                    token.type = FMC_CalcComponentType.ReferenceBrokenSomething;
                }
            }
        }

        /// <summary>
        /// Wraps the string in a MemoryStream for the readers above. StreamWriter encodes UTF-8 by
        /// default and StreamReader decodes UTF-8 by default, so the characters read back equal the
        /// string.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is flushed but not disposed, since disposing it would also close the
            // MemoryStream.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so reading starts at the first byte.
            stream.Position = 0;
            return stream;
        }
    }
}
