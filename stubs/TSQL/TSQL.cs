// Stand-in for the TSQL.Parser package (not served here): only what MSSQL_SQLTemplate calls.
// The parsing is handed on to Microsoft.SqlServer.TransactSql.ScriptDom.
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using TSQL.Statements;
using TSQL.Tokens;

namespace TSQL
{
    public static class TSQLStatementReader
    {
        private static readonly HashSet<string> _pairOperators = new HashSet<string> { ">=", "<=", "<>", "!=" };

        /// <summary>
        /// Statements of the text, or null when it does not parse as T-SQL.
        /// </summary>
        public static List<TSQLStatement> ParseStatements(string tsqlText, bool useQuotedIdentifiers, bool includeWhitespace)
        {
            IList<ParseError> errors;
            TSqlFragment fragment = new TSql170Parser(useQuotedIdentifiers).Parse(new StringReader(tsqlText ?? ""), out errors);
            // Any parse error gives null here, because this stub hands the text to ScriptDom's
            // validating parser; the TSQL.Parser package only tokenizes and does not validate
            // syntax.
            if (errors.Count > 0 || !(fragment is TSqlScript))
            {
                return null;
            }

            List<TSQLStatement> statements = new List<TSQLStatement>();
            IList<TSqlParserToken> stream = fragment.ScriptTokenStream;
            foreach (TSqlBatch batch in ((TSqlScript)fragment).Batches)
            {
                foreach (TSqlStatement statement in batch.Statements)
                {
                    TSQLStatement stmt = new TSQLStatement();
                    for (int i = statement.FirstTokenIndex; i <= statement.LastTokenIndex; i++)
                    {
                        TSqlParserToken token = stream[i];
                        switch (token.TokenType)
                        {
                            case TSqlTokenType.SingleLineComment:
                            case TSqlTokenType.MultilineComment:
                                continue;
                            case TSqlTokenType.Semicolon:
                                if (i == statement.LastTokenIndex) continue;
                                break;
                            case TSqlTokenType.WhiteSpace:
                                if (!includeWhitespace) continue;
                                break;
                        }

                        if (i < statement.LastTokenIndex && _pairOperators.Contains(token.Text + stream[i + 1].Text))
                        {
                            stmt.Tokens.Add(new TSQLToken(token.Text + stream[i + 1].Text, TSQLTokenType.Operator));
                            i++;
                        }
                        else
                        {
                            stmt.Tokens.Add(new TSQLToken(token.Text, _getType(token)));
                        }
                    }
                    statements.Add(stmt);
                }
            }
            return statements;
        }

        private static TSQLTokenType _getType(TSqlParserToken i_token)
        {
            switch (i_token.TokenType)
            {
                case TSqlTokenType.Identifier:
                case TSqlTokenType.QuotedIdentifier:
                    return TSQLTokenType.Identifier;
                case TSqlTokenType.Variable:
                    return TSQLTokenType.Variable;
                case TSqlTokenType.LeftParenthesis:
                case TSqlTokenType.RightParenthesis:
                case TSqlTokenType.Comma:
                case TSqlTokenType.Dot:
                    return TSQLTokenType.Character;
                case TSqlTokenType.Integer:
                case TSqlTokenType.Numeric:
                case TSqlTokenType.Real:
                case TSqlTokenType.Money:
                    return TSQLTokenType.NumericLiteral;
                case TSqlTokenType.AsciiStringLiteral:
                case TSqlTokenType.UnicodeStringLiteral:
                    return TSQLTokenType.StringLiteral;
                case TSqlTokenType.WhiteSpace:
                    return TSQLTokenType.Whitespace;
            }
            return i_token.IsKeyword() ? TSQLTokenType.Keyword : TSQLTokenType.Operator;
        }
    }
}

namespace TSQL.Statements
{
    public class TSQLStatement
    {
        public List<TSQLToken> Tokens { get; } = new List<TSQLToken>();
    }
}

namespace TSQL.Tokens
{
    public enum TSQLTokenType
    {
        Identifier,
        Variable,
        Character,
        Keyword,
        Operator,
        NumericLiteral,
        StringLiteral,
        Whitespace
    }

    public class TSQLToken
    {
        public TSQLToken(string i_sText, TSQLTokenType i_eType)
        {
            Text = i_sText;
            Type = i_eType;
        }

        public string Text { get; private set; }

        public TSQLTokenType Type { get; private set; }
    }
}

namespace TSQL.Keywords
{
}

namespace TSQL.Symbols
{
}
