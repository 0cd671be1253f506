/*
 * Checks how the calculation parser splits text into tokens. Parsed joins each token as type:text,
 * separated by bars, so a single string compare covers the order, types and exact boundaries of
 * the whole token stream.
 */
using System.Linq;
using FMComparison_Core;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// Calculation texts split as the edited-record check splits them, through streamParseFMPCalc.
    /// </summary>
    public class CalcStringCommentParserTests
    {
        static string Parsed(string calc) =>
            string.Join("|", new FMC_CalcStringCommentParser().streamParseFMPCalc(calc).Select(t => t.type + ":" + t.text));

        [Fact]
        public void TextEndingInsideCommentOrStringKeepsItsType()
        {
            // The text stops inside a comment or an unclosed string, yet its last token keeps that
            // type and is not dropped.
            Assert.Equal("Logical:Sam |CommentLine:// note", Parsed("Sam // note"));
            Assert.Equal("NumericConstant:1 |CommentBlock:/* a*\"b\" *", Parsed("1 /* a*\"b\" *"));
            Assert.Equal("Logical:x |Operator:&|Logical: |String:\"abc", Parsed("x & \"abc"));
        }

        [Fact]
        public void DollarVariablesStayCodeBesideReferences()
        {
            // $ and $$ names stay inside logical text. ${ and } around a field reference become
            // ReferenceLiteral tokens, while a } inside quotes stays string text.
            Assert.Equal("Logical:$x|Operator:/|String:\"}\"|Logical: |Operator:&|Logical: $$y |Operator:&|Logical: " +
                "|ReferenceLiteral:${|FieldReference: T::F |ReferenceLiteral:}", Parsed("$x/\"}\" & $$y & ${ T::F }"));
        }
    }
}
