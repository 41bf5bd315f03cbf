/*
 * Checks the parser on decoding, operator precedence and grouping, a missing $filter, and each
 * kind of malformed filter.
 */
using System;
using Nordetra.ServiceModel.Query;
using Xunit;

namespace Nordetra.ServiceModel.Tests
{
    /// <summary>
    /// Checks the $filter rules that CrmOnlineClient's saved-view lookup rests on.
    /// </summary>
    public class QueryStringParserTests
    {
        /// <summary>
        /// Prints a leaf as its text and any other node as a parenthesized infix of its first two
        /// children; the root has one child, so tests print Children[0].
        /// </summary>
        private static string Show(FilterNode node)
        {
            return node.Children.Count == 0 ? node.StringValue : "(" + Show(node.Children[0]) + " " + node.StringValue + " " + Show(node.Children[1]) + ")";
        }

        [Fact]
        public void DecodedComparisonBecomesOperatorWithPropertyAndLiteral()
        {
            // Decoded, the value is name eq 'it''s & or', and the quotes keep the inner or from
            // being read as a keyword.
            var comparison = Assert.Single(new QueryStringParser("?$top=5&$filter=name%20eq%20'it''s%20%26%20or'").Filter.Children);
            Assert.Equal(FilterNodeType.OperatorComparison, comparison.Type);
            Assert.Equal("(name eq it's & or)", Show(comparison));
        }

        [Fact]
        public void AndBindsTighterThanOrUnlessParenthesized()
        {
            var plain = new QueryStringParser("$filter=a eq 1 or b ne true and c gt 2").Filter.Children[0];
            Assert.Equal(FilterNodeType.OperatorLogical, plain.Type);
            Assert.Equal("((a eq 1) or ((b ne true) and (c gt 2)))", Show(plain));
            Assert.Equal("(((a eq 1) or (b le null)) and (c lt 2))", Show(new QueryStringParser("$filter=(a eq 1 or b le null) and c lt 2").Filter.Children[0]));
        }

        [Fact]
        public void NoFilterGivesNull()
        {
            Assert.Null(new QueryStringParser("?$top=1&name=x").Filter);
        }

        /// <summary>
        /// Each case fails differently: a missing literal, a quoted token where an operator
        /// belongs, an unclosed group, and a lone quote.
        /// </summary>
        [Theory]
        [InlineData("$filter=name eq")]
        [InlineData("$filter=name 'x'")]
        [InlineData("$filter=(a eq 1")]
        [InlineData("$filter=name eq 'open")]
        public void MalformedFilterThrows(string query)
        {
            Assert.Throws<FormatException>(() => new QueryStringParser(query));
        }
    }
}
