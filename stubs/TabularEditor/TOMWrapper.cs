// Stand-in for TabularEditor.TOMWrapper: reads the TMSL JSON of a model.bim or database.json into an
// object graph whose properties read and write that JSON, and writes it back to its file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabularEditor.TOMWrapper
{
    public interface ITabularObject
    {
        string Name { get; }
    }

    public abstract class TabularObject : ITabularObject
    {
        internal readonly JObject Json;

        protected TabularObject(JObject json, Model model)
        {
            Json = json;
            Model = model ?? (Model)this;
        }

        public Model Model { get; }
        public virtual string Name { get => Get<string>("name"); set => Set("name", value); }
        public string Description { get => Get<string>("description"); set => Set("description", value); }
        public bool IsHidden { get => Get<bool>("isHidden"); set => Set("isHidden", value ? (object)true : null); }

        /// <summary>The value under key; TMSL may write long text as an array of lines.</summary>
        protected T Get<T>(string key)
        {
            JToken token = Json[key];
            if (token == null || token.Type == JTokenType.Null) return default;
            if (token is JArray lines && typeof(T) == typeof(string)) return (T)(object)string.Join("\n", lines);
            return token.ToObject<T>();
        }

        protected void Set(string key, object value)
        {
            if (value == null) Json.Remove(key);
            else Json[key] = JToken.FromObject(value);
        }

        /// <summary>The C# expression that reaches this object from Model.</summary>
        internal abstract string LinqPath { get; }

        internal static string Quote(string name) => JsonConvert.ToString(name);

        internal static TabularObjectCollection<T> Read<T>(JObject json, string key, System.Func<JObject, T> create) where T : TabularObject
        {
            var items = json[key] as JArray ?? new JArray();
            return new TabularObjectCollection<T>(items.OfType<JObject>().Select(create));
        }
    }

    public class TabularObjectCollection<T> : List<T> where T : TabularObject
    {
        public TabularObjectCollection(IEnumerable<T> items) : base(items) { }

        public T this[string name] => this.FirstOrDefault(o => o.Name == name);
    }

    public static class TabularObjectHelper
    {
        public static string GetLinqPath(TabularObject obj) => obj.LinqPath;
    }

    /// <summary>Opens a model file; Save writes the model, with any changes, back to it.</summary>
    public class TabularModelHandler
    {
        private readonly string path;
        private readonly JObject root;

        /// <summary>
        /// The settings argument is ignored in this stub, unlike Tabular Editor, whose model
        /// handler reads its options from it.
        /// </summary>
        public TabularModelHandler(string path, object settings)
        {
            this.path = path;
            root = JObject.Parse(File.ReadAllText(path));
            var modelJson = root["model"] as JObject ?? root;
            Model = new Model(modelJson, this, root.Value<int?>("compatibilityLevel") ?? 1200);
        }

        public Model Model { get; }

        public void Save() => File.WriteAllText(path, root.ToString(Formatting.Indented));
    }

    public class Model : TabularObject
    {
        internal Model(JObject json, TabularModelHandler handler, int compatibilityLevel) : base(json, null)
        {
            Handler = handler;
            CompatibilityLevel = compatibilityLevel;
            DataSources = Read(json, "dataSources", j => new DataSource(j, this));
            Tables = Read(json, "tables", j => new Table(j, this));
            Relationships = Read(json, "relationships", j => new Relationship(j, this));
            Perspectives = Read(json, "perspectives", j => new Perspective(j, this));
            Cultures = Read(json, "cultures", j => new Culture(j, this));
            Roles = Read(json, "roles", j => new ModelRole(j, this));
            Expressions = Read(json, "expressions", j => new NamedExpression(j, this));
        }

        public TabularModelHandler Handler { get; }
        public int CompatibilityLevel { get; }
        public TabularObjectCollection<Table> Tables { get; }
        public TabularObjectCollection<Relationship> Relationships { get; }
        public TabularObjectCollection<Perspective> Perspectives { get; }
        public TabularObjectCollection<Culture> Cultures { get; }
        public TabularObjectCollection<DataSource> DataSources { get; }
        public TabularObjectCollection<ModelRole> Roles { get; }
        public TabularObjectCollection<NamedExpression> Expressions { get; }
        internal override string LinqPath => "Model";

        /// <summary>Every object of the model, the model first.</summary>
        public IEnumerable<TabularObject> AllObjects()
        {
            yield return this;
            foreach (var o in DataSources.Concat<TabularObject>(Relationships).Concat(Perspectives).Concat(Cultures).Concat(Expressions)) yield return o;
            foreach (var role in Roles) { yield return role; foreach (var p in role.TablePermissions) yield return p; }
            foreach (var table in Tables)
            {
                yield return table;
                if (table.CalculationGroup != null) yield return table.CalculationGroup;
                foreach (var item in table.CalculationItems) yield return item;
                foreach (var column in table.Columns)
                {
                    yield return column;
                    foreach (var variation in column.Variations) yield return variation;
                    if (column.AlternateOf != null) yield return column.AlternateOf;
                }
                foreach (var measure in table.Measures) { yield return measure; if (measure.KPI != null) yield return measure.KPI; }
                foreach (var hierarchy in table.Hierarchies) { yield return hierarchy; foreach (var level in hierarchy.Levels) yield return level; }
                foreach (var partition in table.Partitions) yield return partition;
            }
        }
    }

    public class Table : TabularObject
    {
        internal Table(JObject json, Model model) : base(json, model)
        {
            Columns = Read(json, "columns", j => new Column(j, this));
            Measures = Read(json, "measures", j => new Measure(j, this));
            Hierarchies = Read(json, "hierarchies", j => new Hierarchy(j, this));
            Partitions = Read(json, "partitions", j => new Partition(j, this));
            if (json["calculationGroup"] is JObject group)
            {
                CalculationGroup = new CalculationGroup(group, this);
                CalculationItems = Read(group, "calculationItems", j => new CalculationItem(j, this));
            }
            else CalculationItems = new TabularObjectCollection<CalculationItem>(Enumerable.Empty<CalculationItem>());
        }

        public TabularObjectCollection<Column> Columns { get; }
        public TabularObjectCollection<Measure> Measures { get; }
        public TabularObjectCollection<Hierarchy> Hierarchies { get; }
        public TabularObjectCollection<Partition> Partitions { get; }
        /// <summary>
        /// Every table in this stub has this list, and it is empty unless the table's JSON has a
        /// calculationGroup, whereas in Tabular Editor calculation items belong only to calculation
        /// group tables.
        /// </summary>
        public TabularObjectCollection<CalculationItem> CalculationItems { get; }
        public CalculationGroup CalculationGroup { get; }
        internal override string LinqPath => $"Model.Tables[{Quote(Name)}]";
    }

    public class Column : TabularObject
    {
        internal Column(JObject json, Table table) : base(json, table.Model)
        {
            Table = table;
            Variations = Read(json, "variations", j => new Variation(j, this));
            if (json["alternateOf"] is JObject alternate) AlternateOf = new AlternateOf(alternate, this);
        }

        public Table Table { get; }
        /// <summary>"data", "calculated" or "calculatedTableColumn"; a column without a type is a data column.</summary>
        public string Type { get => Get<string>("type") ?? "data"; set => Set("type", value); }
        /// <summary>
        /// Type, DataType, SummarizeBy and Relationship.CrossFilteringBehavior are plain strings in
        /// this stub, copied straight from the TMSL, while Tabular Editor exposes them as TOM enum
        /// values, so comparisons here must use the TMSL spelling, such as "oneDirection".
        /// </summary>
        public string DataType { get => Get<string>("dataType"); set => Set("dataType", value); }
        public string SourceColumn { get => Get<string>("sourceColumn"); set => Set("sourceColumn", value); }
        public string SummarizeBy { get => Get<string>("summarizeBy") ?? "default"; set => Set("summarizeBy", value); }
        public TabularObjectCollection<Variation> Variations { get; }
        public AlternateOf AlternateOf { get; }
        internal override string LinqPath => $"{Table.LinqPath}.Columns[{Quote(Name)}]";
    }

    public class Measure : TabularObject
    {
        internal Measure(JObject json, Table table) : base(json, table.Model)
        {
            Table = table;
            if (json["kpi"] is JObject kpi) KPI = new KPI(kpi, this);
        }

        public Table Table { get; }
        public string Expression { get => Get<string>("expression"); set => Set("expression", value); }
        public string FormatString { get => Get<string>("formatString"); set => Set("formatString", value); }
        public KPI KPI { get; }
        internal override string LinqPath => $"{Table.LinqPath}.Measures[{Quote(Name)}]";
    }

    public class KPI : TabularObject
    {
        internal KPI(JObject json, Measure measure) : base(json, measure.Model) { Measure = measure; }

        public Measure Measure { get; }
        public Table Table => Measure.Table;
        public override string Name { get => Measure.Name; set => Measure.Name = value; }
        internal override string LinqPath => $"{Measure.LinqPath}.KPI";
    }

    public class Hierarchy : TabularObject
    {
        internal Hierarchy(JObject json, Table table) : base(json, table.Model)
        {
            Table = table;
            Levels = Read(json, "levels", j => new Level(j, this));
        }

        public Table Table { get; }
        public TabularObjectCollection<Level> Levels { get; }
        internal override string LinqPath => $"{Table.LinqPath}.Hierarchies[{Quote(Name)}]";
    }

    public class Level : TabularObject
    {
        internal Level(JObject json, Hierarchy hierarchy) : base(json, hierarchy.Model) { Hierarchy = hierarchy; }

        public Hierarchy Hierarchy { get; }
        internal override string LinqPath => $"{Hierarchy.LinqPath}.Levels[{Quote(Name)}]";
    }

    public class Partition : TabularObject
    {
        internal Partition(JObject json, Table table) : base(json, table.Model) { Table = table; }

        public Table Table { get; }
        internal override string LinqPath => $"{Table.LinqPath}.Partitions[{Quote(Name)}]";
    }

    public class CalculationGroup : TabularObject
    {
        internal CalculationGroup(JObject json, Table table) : base(json, table.Model) { Table = table; }

        public Table Table { get; }
        public override string Name { get => Table.Name; set => Table.Name = value; }
        internal override string LinqPath => $"{Table.LinqPath}.CalculationGroup";
    }

    public class CalculationItem : TabularObject
    {
        internal CalculationItem(JObject json, Table table) : base(json, table.Model) { CalculationGroupTable = table; }

        public Table CalculationGroupTable { get; }
        public string Expression { get => Get<string>("expression"); set => Set("expression", value); }
        internal override string LinqPath => $"{CalculationGroupTable.LinqPath}.CalculationItems[{Quote(Name)}]";
    }

    public class Variation : TabularObject
    {
        internal Variation(JObject json, Column column) : base(json, column.Model) { Column = column; }

        public Column Column { get; }
        internal override string LinqPath => $"{Column.LinqPath}.Variations[{Quote(Name)}]";
    }

    public class AlternateOf : TabularObject
    {
        internal AlternateOf(JObject json, Column column) : base(json, column.Model) { Column = column; }

        public Column Column { get; }
        public override string Name { get => Column.Name; set => Column.Name = value; }
        internal override string LinqPath => $"{Column.LinqPath}.AlternateOf";
    }

    public class Relationship : TabularObject
    {
        internal Relationship(JObject json, Model model) : base(json, model) { }

        public int MetadataIndex => Model.Relationships.IndexOf(this);
        public string CrossFilteringBehavior { get => Get<string>("crossFilteringBehavior") ?? "oneDirection"; set => Set("crossFilteringBehavior", value); }
        internal override string LinqPath => $"Model.Relationships[{MetadataIndex}]";
    }

    public class Perspective : TabularObject
    {
        internal Perspective(JObject json, Model model) : base(json, model) { }

        internal override string LinqPath => $"Model.Perspectives[{Quote(Name)}]";
    }

    public class Culture : TabularObject
    {
        internal Culture(JObject json, Model model) : base(json, model) { }

        internal override string LinqPath => $"Model.Cultures[{Quote(Name)}]";
    }

    public class DataSource : TabularObject
    {
        internal DataSource(JObject json, Model model) : base(json, model) { }

        internal override string LinqPath => $"Model.DataSources[{Quote(Name)}]";
    }

    public class ModelRole : TabularObject
    {
        internal ModelRole(JObject json, Model model) : base(json, model)
        {
            TablePermissions = Read(json, "tablePermissions", j => new TablePermission(j, this));
        }

        public TabularObjectCollection<TablePermission> TablePermissions { get; }
        internal override string LinqPath => $"Model.Roles[{Quote(Name)}]";
    }

    public class TablePermission : TabularObject
    {
        internal TablePermission(JObject json, ModelRole role) : base(json, role.Model) { Role = role; }

        public ModelRole Role { get; }
        public Table Table => Model.Tables[Name];
        internal override string LinqPath => $"{Role.LinqPath}.TablePermissions[{Quote(Name)}]";
    }

    public class NamedExpression : TabularObject
    {
        internal NamedExpression(JObject json, Model model) : base(json, model) { }

        internal override string LinqPath => $"Model.Expressions[{Quote(Name)}]";
    }
}
