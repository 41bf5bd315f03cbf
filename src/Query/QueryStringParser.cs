/*
 * Finds the $filter parameter of a query string and parses it into a Root FilterNode over one
 * expression built from or, and, parenthesized groups and property-operator-literal comparisons.
 * ParseFilter splits the text into _tokens, and the recursive methods consume them by advancing
 * the shared _position, so each instance runs one parse at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Nordetra.ServiceModel.Query
{
    /// <summary>
    /// Reads a URL query string and parses its OData-style $filter parameter into a tree of
    /// FilterNode objects.
    /// </summary>
    public class QueryStringParser
    {
        private static readonly string[] ComparisonOperators = { "eq", "ne", "gt", "ge", "lt", "le" };
        private List<string> _tokens;
        private int _position;

        //Initializes a new instance of the QueryStringParser class.
        public QueryStringParser(string query)
        {
            // Pairs are split on '&' before unescaping, so an encoded %26 stays inside its value.
            // A repeated $filter overwrites the earlier one, and an empty value throws because no
            // operand is found.
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                if (Uri.UnescapeDataString(parts[0]) == "$filter")
                    Filter = ParseFilter(parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "");
            }
        }

        //Gets the root node of the $filter expression, or null when there is no $filter.
        public FilterNode Filter { get; private set; }

        private FilterNode ParseFilter(string filter)
        {
            // Tokens: quoted strings ('' is one quote), a lone (unclosed) quote, parentheses and words.
            _tokens = Regex.Matches(filter, @"'(?:[^']|'')*'|'|[()]|[^\s()']+").Cast<Match>().Select(m => m.Value).ToList();
            if (_tokens.Contains("'"))
                throw new FormatException("Unclosed string in $filter.");
            _position = 0;
            var root = new FilterNode(FilterNodeType.Root, null, ParseOr());
            // Leftover tokens, such as a stray ')' or two comparisons with no and/or between them,
            // mean the expression ended early.
            if (_position < _tokens.Count)
                throw new FormatException("Unexpected text in $filter.");
            return root;
        }

        /// <summary>
        /// Or binds loosest and is left-associative, so a eq 1 or b eq 2 or c eq 3 becomes
        /// or(or(first, second), third).
        /// </summary>
        private FilterNode ParseOr()
        {
            var left = ParseAnd();
            while (Accept("or"))
                left = new FilterNode(FilterNodeType.OperatorLogical, "or", left, ParseAnd());
            return left;
        }

        private FilterNode ParseAnd()
        {
            var left = ParseComparison();
            while (Accept("and"))
                left = new FilterNode(FilterNodeType.OperatorLogical, "and", left, ParseComparison());
            return left;
        }

        private FilterNode ParseComparison()
        {
            if (Accept("("))
            {
                var inner = ParseOr();
                if (!Accept(")"))
                    throw new FormatException("Missing ')' in $filter.");
                return inner;
            }
            var property = new FilterNode(FilterNodeType.Property, Operand());
            // At the end of input op is null, which IndexOf reports as -1, like an unknown word;
            // the check is case-sensitive, so EQ fails.
            var op = _position < _tokens.Count ? _tokens[_position++] : null;
            if (Array.IndexOf(ComparisonOperators, op) < 0)
                throw new FormatException("Missing or unknown operator in $filter.");
            return new FilterNode(FilterNodeType.OperatorComparison, op, property, new FilterNode(FilterNodeType.Literal, Operand()));
        }

        private string Operand()
        {
            if (_position >= _tokens.Count || _tokens[_position] == "(" || _tokens[_position] == ")")
                throw new FormatException("Missing operand in $filter.");
            var token = _tokens[_position++];
            // A quoted token loses its outer quotes and each '' becomes one quote, so 'it''s'
            // gives it's; the node keeps no mark of whether the text was quoted.
            return token.StartsWith("'") ? token.Substring(1, token.Length - 2).Replace("''", "'") : token;
        }

        private bool Accept(string token)
        {
            if (_position >= _tokens.Count || _tokens[_position] != token)
                return false;
            _position++;
            return true;
        }
    }
}
