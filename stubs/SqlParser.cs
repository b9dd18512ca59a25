// Stand-in for Sage.Data.CRE, the maker's SQL parser, which can't be had. It holds only the members that
// CSVCommand calls, and hands the parsing itself to Microsoft.SqlServer.TransactSql.ScriptDom.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Parses the SQL text that CSVCommand wraps in a procedure.
	/// </summary>
	public class xSQLController
	{
		/// <summary>
		/// The "CREATE PROCEDURE name (…) AS" header. ScriptDom rejects its empty "()", so it is taken off here.
		/// </summary>
		private static readonly Regex _procedureHeader = new Regex(@"^\s*CREATE\s+PROCEDURE\s+[^\s(]+\s*\([^)]*\)\s*AS\s", RegexOptions.IgnoreCase);

		/// <returns>The declarations: one StoredProcedure made from the statement after the header. Its
		/// TypeOfQuery is Unknown where the statement doesn't parse or is of another kind.</returns>
		public ArrayList Parse(string text)
		{
			var procedure = new StoredProcedure();
			IList<ParseError> errors;
			var script = (TSqlScript)new TSql170Parser(true).Parse(new StringReader(_procedureHeader.Replace(text, string.Empty)), out errors);
			if (errors.Count == 0 && script.Batches.Count == 1 && script.Batches[0].Statements.Count == 1)
			{
				Read(script.Batches[0].Statements[0], procedure);
			}
			return new ArrayList { procedure };
		}

		private static void Read(TSqlStatement statement, StoredProcedure procedure)
		{
			switch (statement)
			{
				case SelectStatement select when select.QueryExpression is QuerySpecification query:
					procedure.TypeOfQuery = StoredProcedure.QueryType.Select;
					foreach (var element in query.SelectElements)
					{
						procedure.SelectFields.Add(Text(element));
						if (element is SelectScalarExpression scalar && scalar.Expression is FunctionCall call
							&& string.Equals(call.FunctionName.Value, "COUNT", StringComparison.OrdinalIgnoreCase))
						{
							procedure.Aggregate = StoredProcedure.AggregateFunction.Count;
						}
					}
					if (query.FromClause != null)
					{
						foreach (var table in query.FromClause.TableReferences)
						{
							AddTable(table, procedure);
						}
					}
					break;

				case InsertStatement insert when insert.InsertSpecification.InsertSource is ValuesInsertSource values:
					procedure.TypeOfQuery = StoredProcedure.QueryType.Insert;
					AddTable(insert.InsertSpecification.Target, procedure);
					foreach (var column in insert.InsertSpecification.Columns)
					{
						procedure.FieldNames.Add(Name(column));
					}
					foreach (var value in values.RowValues.SelectMany(row => row.ColumnValues))
					{
						procedure.FieldValues.Add(Text(value));
					}
					break;

				case UpdateStatement update:
					procedure.TypeOfQuery = StoredProcedure.QueryType.Update;
					AddTable(update.UpdateSpecification.Target, procedure);
					foreach (var assignment in update.UpdateSpecification.SetClauses.OfType<AssignmentSetClause>())
					{
						procedure.FieldNames.Add(Name(assignment.Column));
						procedure.FieldValues.Add(Text(assignment.NewValue));
					}
					if (update.UpdateSpecification.WhereClause != null)
					{
						procedure.WhereClause = Text(update.UpdateSpecification.WhereClause.SearchCondition);
					}
					break;
			}
		}

		private static void AddTable(TableReference table, StoredProcedure procedure)
		{
			if (table is NamedTableReference named)
			{
				procedure.TableNames.Add(named.SchemaObject.BaseIdentifier.Value);
			}
		}

		private static string Name(ColumnReferenceExpression column)
		{
			return column.MultiPartIdentifier.Identifiers.Last().Value;
		}

		/// <summary>
		/// The fragment's text as written.
		/// </summary>
		private static string Text(TSqlFragment fragment)
		{
			var tokens = fragment.ScriptTokenStream.Skip(fragment.FirstTokenIndex).Take(fragment.LastTokenIndex - fragment.FirstTokenIndex + 1);
			return string.Concat(tokens.Select(token => token.Text));
		}
	}

	/// <summary>
	/// One parsed statement: what kind it is and the names and values it holds.
	/// </summary>
	public class StoredProcedure
	{
		public enum QueryType
		{
			Unknown,
			Select,
			Insert,
			Update
		}

		public enum AggregateFunction
		{
			NONE,
			Count
		}

		public QueryType TypeOfQuery { get; internal set; }
		public AggregateFunction Aggregate { get; internal set; }
		public StringCollection SelectFields { get; } = new StringCollection();
		public StringCollection TableNames { get; } = new StringCollection();
		public StringCollection FieldNames { get; } = new StringCollection();
		public StringCollection FieldValues { get; } = new StringCollection();
		/// <summary>
		/// The condition of an UPDATE's WHERE as written; empty where there is none.
		/// </summary>
		public string WhereClause { get; internal set; } = string.Empty;
	}
}
