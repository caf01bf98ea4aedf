using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Core.Service;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Draderel.Tests.Sql
{
	/// <summary>
	/// The SQL scripts of DRADEREL and LICENCE (sql/*.sql), read through the resources of the parts that embed them and
	/// checked with the code that uses them: the consistency check of 014 and the schema-repair scraper of 013.
	/// </summary>
	public class DraderelScriptTests
	{
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		private static string Resource(Assembly assembly, string name)
		{
			// The class behind the part's Properties/Resources.resx (its LogicalName less ".resources").
			var resx = assembly.GetManifestResourceNames().Single(n => n.EndsWith(".Properties.Resources.resources"));
			return (string) assembly.GetType(resx.Substring(0, resx.Length - ".resources".Length)).GetProperty(name, Any).GetValue(null);
		}

		private static object Call(Type type, string method, params object[] arguments)
		{
			return type.GetMethod(method, Any).Invoke(null, arguments);
		}

		private static Assembly Core => typeof(CoreService).Assembly;

		private static Assembly Installer => typeof(Draderel.Installer.Program).Assembly;

		// Core's and the Updater's scraper input: draderel, licence, unicornProcedure, draderelTrigger, draderelView.
		private static string ScraperSql => (string) Call(typeof(CoreService), "GetSql");

		/// <summary>Parses the text and each text run through EXEC('...') in it; returns every statement found.</summary>
		private static List<TSqlStatement> Parse(string sql)
		{
			IList<ParseError> errors;
			var fragment = new TSql150Parser(true).Parse(new StringReader(sql), out errors);
			Assert.True(errors.Count == 0, string.Join("\n", errors.Select(e => $"line {e.Line}: {e.Message}")) + "\n" + sql);
			var collector = new Collector();
			fragment.Accept(collector);
			foreach (var text in collector.ExecTexts.ToList())
				collector.Statements.AddRange(Parse(text));
			return collector.Statements;
		}

		private class Collector : TSqlFragmentVisitor
		{
			public readonly List<TSqlStatement> Statements = new List<TSqlStatement>();
			public readonly List<string> ExecTexts = new List<string>();

			public override void Visit(TSqlStatement node) => Statements.Add(node);

			public override void Visit(ExecutableStringList node)
			{
				if (node.Strings.All(s => s is StringLiteral))
					ExecTexts.Add(string.Concat(node.Strings.Cast<StringLiteral>().Select(s => s.Value)));
			}
		}

		private static string Name(SchemaObjectName name) => name.BaseIdentifier.Value;

		/// <summary>"table!column" for each table and view the statements create, as GetTableInfos lists them.</summary>
		private static List<string> TableInfos(IEnumerable<TSqlStatement> statements)
		{
			var columns = new Dictionary<string, List<string>>();
			foreach (var statement in statements)
			{
				if (statement is CreateTableStatement table)
					columns[Name(table.SchemaObjectName)] = table.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value).ToList();
				if (statement is CreateViewStatement view)
				{
					var query = (QuerySpecification) view.SelectStatement.QueryExpression;
					columns[Name(view.SchemaObjectName)] = query.SelectElements.SelectMany(element =>
						element is SelectStarExpression
							? columns[Name(((NamedTableReference) query.FromClause.TableReferences[0]).SchemaObject)]
							: new List<string> { ((SelectScalarExpression) element).ColumnName?.Value
								?? ((ColumnReferenceExpression) ((SelectScalarExpression) element).Expression).MultiPartIdentifier.Identifiers.Last().Value }).ToList();
				}
			}
			return columns.SelectMany(t => t.Value.Select(c => t.Key + "!" + c)).ToList();
		}

		/// <summary>What DatabaseConnector.CheckConsistency reports missing, as "class: Column "x" not found".</summary>
		private static List<string> Missing(List<string> tableInfos, Type[] types)
		{
			var missing = (Dictionary<Type, List<string>>) typeof(DatabaseConnector).GetMethod("CheckConsistency", Any)
				.Invoke(new DatabaseConnector(), new object[] { tableInfos, types });
			return missing.SelectMany(m => m.Value.Select(column => m.Key.Name + ": " + column)).ToList();
		}

		// Every TableObject class of 014 (33 U* tables, 4 V* views, ULicence), as CheckConsistencyExcept picks them.
		private static Type[] TableTypes => typeof(TableObject).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(TableObject)) && !t.IsAbstract).ToArray();

		[Fact]
		public void EveryScript_ParsesAsOneBatch_AsEachPartEmbedsIt()
		{
			var scripts = new Dictionary<string, string>
			{
				{ "Core draderel", Resource(Core, "draderel") }, { "Core licence", Resource(Core, "licence") },
				{ "Core draderelClear", Resource(Core, "draderelClear") }, { "Core draderelView", Resource(Core, "draderelView") },
				{ "Core unicornProcedure", Resource(Core, "unicornProcedure") }, { "Core draderelTrigger", Resource(Core, "draderelTrigger") },
				// The console install runs draderel and licence in one batch on master, the version statements the other three.
				{ "Installer getSQL", Draderel.Installer.Program.getSQL() },
				{ "UpdateQueries GetUnicornSql", (string) Call(typeof(UpdateQueries), "GetUnicornSql") },
				{ "Updater draderelClear", Resource(typeof(Draderel.Updater.Update).Assembly, "draderelClear") },
			};
			foreach (var part in new[] { "namen", "namen2", "namen3", "namen4", "namen5", "namen6" })
				scripts.Add("Installer " + part, Resource(Installer, part));

			Assert.Equal(ScraperSql, Call(typeof(Draderel.Updater.Update), "getSQL"));
			Assert.StartsWith("USE DRADEREL;", Draderel.Installer.Program.getSQL().Split('\n').First(l => !l.StartsWith("--")));
			foreach (var script in scripts)
			{
				Assert.False(script.Value.Split('\n').Any(l => l.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)), script.Key);
				Assert.True(Parse(script.Value).Count > 0, script.Key);
			}

			// tNamen: one guarded INSERT per part, every sex m or w (UNamen.GetSex, Wawi's Sex.GetSex).
			foreach (var part in scripts.Where(s => s.Key.StartsWith("Installer namen")))
			{
				var guarded = Assert.IsType<IfStatement>(Assert.Single(Parse(part.Value).OfType<IfStatement>()));
				var insert = Assert.IsType<InsertStatement>(guarded.ThenStatement);
				var rows = ((ValuesInsertSource) insert.InsertSpecification.InsertSource).RowValues;
				Assert.True(rows.Count > 20, part.Key);
				Assert.All(rows, row => Assert.Contains(((StringLiteral) row.ColumnValues[1]).Value, new[] { "m", "w" }));
			}
		}

		[Fact]
		public void EveryRegisteredColumn_IsCreated_InItsDatabase()
		{
			// DRADEREL: the tables, then the views over them (what a run of draderel and draderelView leaves behind).
			var draderel = TableInfos(Parse(Resource(Core, "draderel")).Concat(Parse(Resource(Core, "draderelView"))));
			Assert.Empty(Missing(draderel, TableTypes.Where(t => t != typeof(ULicence)).ToArray()));
			Assert.Equal(33, draderel.Select(i => i.Split('!')[0]).Distinct().Count(n => n.StartsWith("t")));

			// LICENCE: tLicence, and its one starting row inserted empty, once (no key, no check value).
			var licence = Parse(Resource(Core, "licence"));
			Assert.Empty(Missing(TableInfos(licence), new[] { typeof(ULicence) }));
			var row = Assert.Single(licence.OfType<InsertStatement>());
			Assert.Equal("tLicence", Name(((NamedTableReference) row.InsertSpecification.Target).SchemaObject));
			Assert.Empty(row.InsertSpecification.Columns);
			Assert.True(((ValuesInsertSource) row.InsertSpecification.InsertSource).IsDefaultValues);
			Assert.Contains(licence.OfType<IfStatement>(), i => i.ThenStatement == row);
		}

		[Fact]
		public void TheSchemaRepair_FindsEachObjectsBlock_AndTheLineOfEachColumn()
		{
			var sql = ScraperSql;
			foreach (var type in TableTypes)
			{
				var instance = (TableObject) Activator.CreateInstance(type);
				// UpdateDatabase's name: tX for a class UX, the class name otherwise.
				var name = type.Name[0] == 'U' ? "t" + type.Name.Substring(1) : type.Name;
				var block = (string) Call(typeof(CoreService), "GetCreateBlock", sql, name);
				Assert.True(block.Length > 0, "no block for " + name);

				// A missing object: the block runs alone and creates it (guarded, so a view run again is a no-op).
				var created = Parse(block);
				Assert.IsType<IfStatement>(created[0]);
				if (name[0] == 'V')
				{
					Assert.Equal(instance.TableName, Name(Assert.Single(created.OfType<CreateViewStatement>()).SchemaObjectName));
					continue;
				}
				Assert.Equal(instance.TableName, Name(Assert.Single(created.OfType<CreateTableStatement>()).SchemaObjectName));

				// A missing column: the first line of the block that names it becomes ALTER TABLE ... ADD.
				for (int i = 0; i < instance.ColumnCount; i++)
				{
					var column = instance.GetColumnName(i);
					var alter = (string) Call(typeof(CoreService), "GetColumnQuery", block, name, column);
					Assert.True(alter.Length > 0, $"{name}.{column}: no line");
					var add = Parse(alter).OfType<AlterTableAddTableElementStatement>().SingleOrDefault();
					Assert.True(add?.Definition.ColumnDefinitions.Single().ColumnIdentifier.Value == column, $"{name}.{column}: {alter}");
				}
			}
		}

		[Fact]
		public void TheSchemaRepair_AddsTheLineThatStartsWithTheMissingColumn()
		{
			var block = "CREATE TABLE \"tArtikel\" (\r\n\"cHashArtikel\" VARCHAR(255) NULL,\r\n\"cHash\" VARCHAR(255) NULL\r\n);";
			Assert.Equal("ALTER TABLE tArtikel ADD \"cHash\" VARCHAR(255) NULL;", Call(typeof(CoreService), "GetColumnQuery", block, "tArtikel", "cHash"));
		}

		[Fact]
		public void EachProcedureAndView_TheCodeCalls_IsCreated_AndDraderelClearDropsOnlyThose()
		{
			// Procedure and parameter names as 014 calls them (Procedures/Unicorn.cs as EXECUTE name @P=@pP, the others bare).
			var called = new Dictionary<string, string[]>
			{
				{ "draderel_spMonitorActvity", new[] { "@ShopId" } }, { "draderel_spSetArtikelMod", new[] { "@ShopId" } },
				{ "draderel_spSetArtikelModVariants", new[] { "@ShopId" } }, { "draderel_spSetModScheduled", new[] { "@Type", "@WawiId", "@ShopId" } },
				{ "draderel_spShrinkDatabase", new[] { "@Mandant", "@Speicherort" } }, { "draderel_spOptimizeDatabase", new[] { "@RecoveryMode" } },
				{ "draderel_spClearOldEntries", new[] { "@ShopId" } }, { "draderel_spDeleteOldMonitor", new string[0] },
				{ "draderel_spDeleteOldLabels", new string[0] }, { "draderel_spReScheduleArtikel", new string[0] },
				{ "draderel_spReScheduleKategorie", new string[0] }, { "draderel_spReScheduleVariant", new string[0] },
				{ "draderel_spReScheduleOldArtikel", new string[0] }, { "draderel_spReScheduleOldVariant", new string[0] },
			};
			var statements = Parse((string) Call(typeof(UpdateQueries), "GetUnicornSql"));
			var procedures = statements.OfType<CreateProcedureStatement>().ToDictionary(p => Name(p.ProcedureReference.Name), p => p.Parameters.Select(a => a.VariableName.Value).ToArray());
			Func<IEnumerable<KeyValuePair<string, string[]>>, IEnumerable<string>> signatures = list => list.Select(p => p.Key + " " + string.Join(", ", p.Value)).OrderBy(p => p);
			Assert.Equal(signatures(called), signatures(procedures));

			var views = statements.OfType<CreateViewStatement>().Select(v => Name(v.SchemaObjectName)).ToList();
			Assert.Equal(TableTypes.Where(t => t.Name[0] == 'V').Select(t => ((TableObject) Activator.CreateInstance(t)).TableName).OrderBy(n => n), views.OrderBy(n => n));

			var triggers = statements.OfType<CreateTriggerStatement>().Select(t => Name(t.Name)).ToList();
			Assert.Equal(6, triggers.Count);

			var clear = Parse(Resource(Core, "draderelClear"));
			Assert.DoesNotContain(clear, s => s is DropTableStatement);
			Assert.Equal(views.Concat(procedures.Keys).Concat(triggers).Concat(new[] { "trAddVariantArtikelToQueue" }).OrderBy(n => n),
				clear.OfType<DropObjectsStatement>().Select(d => Name(d.Objects.Single())).OrderBy(n => n));
		}
	}
}
