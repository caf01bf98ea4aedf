using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Draderel.Common.Database;
using Draderel.Common.Database.Views;
using Draderel.Common.Interface;
using Draderel.Core.Service;
using Draderel.Wawi.JTL.Table;
using Draderel.Wawi.JTL.Views;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Draderel.Tests.Sql
{
	/// <summary>
	/// The scripts Core runs in every JTL-Wawi database (CoreService.Setup.cs ExecuteSqlFile), read as Core reads them: from its
	/// embedded resources. Each runs as one batch at every start, so it must parse, hold no GO and guard every statement;
	/// the text inside each EXEC('...') is parsed as the batch the server makes of it.
	/// </summary>
	public class WawiScriptTests
	{
		private static readonly string[] Scripts = { "wawi", "wawiFunction", "wawiView", "wawiProcedure", "wawiTrigger", "wawiClear" };
		private static readonly string[] ChangeCacheViews = { "draderel_vArtikel", "draderel_vArtikelQuick", "draderel_vKategorie", "draderel_vKundengruppe", "draderel_vVersand" };

		private static string Resource(string name)
		{
			return (string) typeof(CoreService).Assembly.GetType("Draderel.Core.Properties.Resources")
				.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		private class Collector : TSqlFragmentVisitor
		{
			public readonly List<TSqlFragment> Nodes = new List<TSqlFragment>();
			public override void Visit(TSqlFragment node) => Nodes.Add(node);
		}

		private static List<TSqlFragment> Descendants(TSqlFragment fragment)
		{
			var collector = new Collector();
			fragment.Accept(collector);
			return collector.Nodes;
		}

		private static TSqlScript ParseScript(string sql, string what)
		{
			var script = (TSqlScript) new TSql150Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
			Assert.True(errors.Count == 0, what + ": " + string.Join("; ", errors.Select(e => $"line {e.Line}: {e.Message}")));
			return script;
		}

		/// <summary>Every node of the script, and of the batch each EXEC('...') text makes, in place of the EXEC.</summary>
		private static List<TSqlFragment> Nodes(string sql, string what)
		{
			var nodes = Descendants(ParseScript(sql, what));
			foreach (var exec in nodes.OfType<ExecutableStringList>().ToList())
				nodes.AddRange(Nodes(string.Concat(exec.Strings.OfType<StringLiteral>().Select(s => s.Value)), what + " EXEC"));
			return nodes;
		}

		private static string Name(SchemaObjectName name) => name.BaseIdentifier.Value;

		/// <summary>Each object the scripts create, with its columns (table, view) or parameters (procedure, without @).</summary>
		private static Dictionary<string, HashSet<string>> Created(out Dictionary<string, CreateTriggerStatement> triggers, out Dictionary<string, CreateViewStatement> views)
		{
			var created = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
			triggers = new Dictionary<string, CreateTriggerStatement>(StringComparer.OrdinalIgnoreCase);
			views = new Dictionary<string, CreateViewStatement>(StringComparer.OrdinalIgnoreCase);
			HashSet<string> Set(IEnumerable<string> names) => new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
			foreach (var node in Scripts.Where(s => s != "wawiClear").SelectMany(s => Nodes(Resource(s), s)))
				switch (node)
				{
					case CreateTableStatement table:
						created[Name(table.SchemaObjectName)] = Set(table.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value));
						break;
					case CreateViewStatement view:
						views[Name(view.SchemaObjectName)] = view;
						created[Name(view.SchemaObjectName)] = Set(((QuerySpecification) view.SelectStatement.QueryExpression).SelectElements
							.Cast<SelectScalarExpression>()
							.Select(e => e.ColumnName?.Value ?? ((ColumnReferenceExpression) e.Expression).MultiPartIdentifier.Identifiers.Last().Value));
						break;
					case CreateProcedureStatement procedure:
						created[Name(procedure.ProcedureReference.Name)] = Set(procedure.Parameters.Select(p => p.VariableName.Value.TrimStart('@')));
						break;
					case CreateTriggerStatement trigger:
						triggers[Name(trigger.Name)] = trigger;
						created[Name(trigger.Name)] = Set(new string[0]);
						break;
					case CreateFunctionStatement function:
						created[Name(function.Name)] = Set(new string[0]);
						break;
				}
			return created;
		}

		/// <summary>A source file of the repository this test was built from (its own path, as the compiler saw it).</summary>
		private static string RepoFile(string path, [CallerFilePath] string self = "")
		{
			var dir = new DirectoryInfo(Path.GetDirectoryName(self));
			while (!Directory.Exists(Path.Combine(dir.FullName, "sql")))
				dir = dir.Parent;
			return File.ReadAllText(Path.Combine(dir.FullName, path));
		}

		[Fact]
		public void Scripts_AreOneGuardedBatchEach_AndParse_TheirExecTextsToo()
		{
			foreach (var name in Scripts)
			{
				var script = ParseScript(Resource(name), name);
				// A GO would make a second batch, which the single SqlCommand sends to the server as a syntax error.
				Assert.Single(script.Batches);
				foreach (var statement in script.Batches[0].Statements)
				{
					// Run again at every start: each statement acts only when its object is missing (or, clearing, present).
					var guarded = Assert.IsType<IfStatement>(statement);
					Assert.Null(guarded.ElseStatement);
					// A view, procedure, trigger or function must open its own batch, so it can only be created inside EXEC.
					Assert.True(guarded.ThenStatement is ExecuteStatement || guarded.ThenStatement is CreateTableStatement || guarded.ThenStatement is DropObjectsStatement,
						name + ": " + guarded.ThenStatement.GetType().Name);
				}
				Nodes(Resource(name), name);
			}
		}

		[Fact]
		public void Scripts_CreateEveryObjectColumnAndParameterTheCodeUses_AndClearDropsThemButNoTable()
		{
			var created = Created(out var triggers, out _);
			void AssertCreated(string name, IEnumerable<string> columns, string user)
			{
				Assert.True(created.ContainsKey(name), $"{name} ({user}) is not created");
				Assert.Empty(columns.Where(c => !created[name].Contains(c)).Select(c => $"{name}.{c} ({user})"));
			}

			// The table and view classes of 018 (and the waiting-tasks view RessourcesService reads in each Wawi).
			var classes = typeof(VChangeCache).Assembly.GetTypes().Where(t => typeof(TableObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
				.Select(t => (TableObject) Activator.CreateInstance(t)).Where(t => t.TableName.StartsWith("draderel_")).Concat(new[] { new VWaitingTasks() }).ToList();
			Assert.Equal(15, classes.Count);
			foreach (var table in classes)
				AssertCreated(table.TableName, Enumerable.Range(0, table.ColumnCount).Select(table.GetColumnName), table.GetType().Name);
			// Raw SQL: VUnhandledWawiVersionUpdate.SetHandled, the procedures 018 Procedures/Unicorn.cs creates, CoreService.Setup.cs.
			AssertCreated("draderel_tWawiVersionHistory", new[] { "cVersion", "dInstallationDate", "bHandled" }, "VUnhandledWawiVersionUpdate");
			AssertCreated("draderel_tShopDeletedArtikel", new[] { "kWawiId", "kShopId", "dDeletionDate" }, "draderel_spSetSpecificArticleShopInactive");
			AssertCreated("draderel_tChangeCache", new[] { "cType", "cStatus" }, "CoreService.ExecuteSqlFile");

			// The procedures 018 calls, with the parameter names it sends, but for those it creates itself.
			foreach (var file in new[] { "Unicorn.cs", "Wawi.cs" })
			{
				var code = RepoFile("018_DraderelWawiJTL/src/Procedures/" + file);
				var own = new HashSet<string>(Regex.Matches(code, @"CREATE PROCEDURE (draderel_\w+)").Cast<Match>().Select(m => m.Groups[1].Value));
				foreach (Match call in Regex.Matches(code, @"ExecuteProcedure\s*\(\s*""(draderel_\w+)""[\s\S]*?\);"))
				{
					if (own.Contains(call.Groups[1].Value))
						continue;
					int method = code.LastIndexOf("public static", call.Index, StringComparison.Ordinal);
					var keys = Regex.Matches(code.Substring(method, call.Index + call.Length - method), @"\{\s*""@?(\w+)""\s*,").Cast<Match>().Select(m => m.Groups[1].Value);
					AssertCreated(call.Groups[1].Value, keys, file);
				}
			}
			// The shipping trigger Core creates in logistics Wawis.
			var versand = Regex.Match(RepoFile("013_DraderelCoreService/src/CoreService.Setup.cs"), @"EXEC (draderel_sp\w+) (.*)");
			AssertCreated(versand.Groups[1].Value, Regex.Matches(versand.Groups[2].Value, @"@(\w+) =").Cast<Match>().Select(m => m.Groups[1].Value), "draderel_trVersand");

			// Shop mode drops this one trigger by its bare name: the article trigger.
			var useless = Resource("UsefulnessDisableTriggerName");
			Assert.Matches(@"^\w+$", useless);
			Assert.Equal("tArtikel", Name(triggers[useless].TriggerObject.Name));

			// wawiClear drops every view, procedure, trigger and function of the scripts (the code's own objects are not
			// among them), and no table: the change cache and the version history keep their rows.
			var clear = Nodes(Resource("wawiClear"), "wawiClear");
			Assert.Empty(clear.OfType<DropTableStatement>());
			Assert.Empty(clear.OfType<TruncateTableStatement>());
			Assert.Empty(clear.OfType<DeleteStatement>());
			var dropped = clear.OfType<DropObjectsStatement>().SelectMany(d => d.Objects.Select(Name)).OrderBy(n => n).ToList();
			var tables = Nodes(Resource("wawi"), "wawi").OfType<CreateTableStatement>().Select(t => Name(t.SchemaObjectName));
			Assert.Equal(created.Keys.Except(tables).OrderBy(n => n), dropped);
		}

		private static bool Where(BooleanExpression condition, IDictionary<string, string> row)
		{
			string Value(ScalarExpression e) => e is StringLiteral s ? s.Value : row[((ColumnReferenceExpression) e).MultiPartIdentifier.Identifiers.Last().Value];
			switch (condition)
			{
				case BooleanParenthesisExpression p:
					return Where(p.Expression, row);
				case BooleanBinaryExpression b:
					return b.BinaryExpressionType == BooleanBinaryExpressionType.And ? Where(b.FirstExpression, row) && Where(b.SecondExpression, row) : Where(b.FirstExpression, row) || Where(b.SecondExpression, row);
				case BooleanIsNullExpression n:
					return (Value(n.Expression) == null) != n.IsNot;
				case BooleanComparisonExpression c:
					string first = Value(c.FirstExpression), second = Value(c.SecondExpression);
					if (first == null || second == null)
						return false;
					return c.ComparisonType == BooleanComparisonType.Equals ? first == second : first != second;
				default:
					throw new NotSupportedException(condition.GetType().Name);
			}
		}

		[Fact]
		public void TriggerStatusTexts_DecodeToTheActionsOfTheChangeCache_AndEachRowLandsInItsView()
		{
			Created(out var triggers, out var views);
			// (cType, cStatus) of every row a trigger writes into the change cache.
			var rows = new List<(string trigger, string type, string status)>();
			foreach (var trigger in triggers)
				foreach (var insert in Descendants(trigger.Value).OfType<InsertSpecification>().Where(i => Name(((NamedTableReference) i.Target).SchemaObject) == "draderel_tChangeCache"))
				{
					var columns = insert.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList();
					var select = (QuerySpecification) ((SelectInsertSource) insert.InsertSource).Select;
					List<string> Texts(string column) => Descendants(select.SelectElements[columns.IndexOf(column)]).OfType<StringLiteral>().Select(s => s.Value).ToList();
					rows.AddRange(from type in Texts("cType") from status in Texts("cStatus") select (trigger.Key, type, status));
				}

			// Decoded as VChangeCache.Status does, each text is one of the actions its readers switch on, never none.
			var actions = new[] { ActionValue.insert, ActionValue.update, ActionValue.delete, ActionValue.change };
			foreach (var row in rows)
			{
				var entry = new VArtikel();
				entry[(int) VChangeCache.Columns.Status] = row.status;
				Assert.True(actions.Contains(entry.Status.Value), $"{row.trigger} writes '{row.status}'");
			}
			Assert.Equal(new[] { "delete", "insert", "update" }, rows.Where(r => r.trigger == "draderel_trArtikel").Select(r => r.status).OrderBy(s => s));
			Assert.Equal(new[] { "Artikel", "Kategorie", "Kundengruppe" }, rows.Select(r => r.type).Distinct().OrderBy(t => t));

			// Each row is read by exactly one change-cache view: stock and price changes by the quick one, every other
			// article change by the full one; shipments, which the code writes itself, by draderel_vVersand.
			string Expected(string type, string status) => type == "Artikel" ? (status == "change" ? "draderel_vArtikelQuick" : "draderel_vArtikel") : type == "Versand" ? "draderel_vVersand" : "draderel_v" + type;
			var all = rows.Select(r => (r.type, r.status)).Concat(new[] { ("Versand", "Add"), ("Versand", ActionValue.insert.ToString()) });
			foreach (var (type, status) in all)
			{
				var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "cType", type }, { "cStatus", status } };
				var readers = ChangeCacheViews.Where(v => Where(((QuerySpecification) views[v].SelectStatement.QueryExpression).WhereClause.SearchCondition, row));
				Assert.Equal(new[] { Expected(type, status) }, readers);
			}
		}
	}
}
