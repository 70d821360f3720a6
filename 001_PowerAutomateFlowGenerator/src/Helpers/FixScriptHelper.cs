/*
 * Turns a failed model object into the text of a C# expression that reaches that same object from
 * Model through table, collection and object names. GetLinqPath is the entry point and passes
 * every object to GetInnerLinq, which picks a path shape by the object's type and quotes each name
 * through Escape.
 */
using PowerAutomateFlowGenerator.Models;
using System;

namespace PowerAutomateFlowGenerator.Helpers
{
    public class FixScriptHelper
    {
        /// <summary>
        /// Every branch calls GetInnerLinq with the same argument, so the type tests do not change
        /// the result; all type handling happens in GetInnerLinq.
        /// </summary>
        public string GetLinqPath(FailedModelDetail model)
        {
            TabularEditor.TOMWrapper.ITabularObject item = model.TabularObject;
            if (item is TabularEditor.TOMWrapper.Column)
            {
                return GetInnerLinq(model);
            }
            else if (item is TabularEditor.TOMWrapper.Partition)
            {
                return GetInnerLinq(model);
            }
            else if (item is TabularEditor.TOMWrapper.Table)
            {
                return GetInnerLinq(model);
            }
            else if (item is TabularEditor.TOMWrapper.DataSource)
            {
                return GetInnerLinq(model);
            }
            else
            {
                return GetInnerLinq(model);
            }
        }

        /// <summary>
        /// The first case whose type matches wins, so case order decides the output for an object
        /// that fits more than one pattern. Most paths end with an 'as' cast to the object's
        /// runtime class name. For example, a column Sales in table Fact gives
        /// (Model.Tables["Fact"].Columns["Sales"] as T), where T is that class name.
        /// </summary>
        public string GetInnerLinq(FailedModelDetail model)
        {
            switch (model.TabularObject)
            {
                case TabularEditor.TOMWrapper.KPI x: return $@"(Model.Tables[""{Escape(x.Table.Name)}""].Measures[""{Escape(x.Name)}""].KPI)";
                // The model is the root of every path, so it is returned as the bare word Model.
                case TabularEditor.TOMWrapper.Model x: return $@"Model";
                case TabularEditor.TOMWrapper.Column x: return $@"(Model.Tables[""{Escape(x.Table.Name)}""].Columns[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.CalculationItem x: return $@"(Model.Tables[""{Escape(x.CalculationGroupTable.Name)}""].CalculationItems[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                // Unlike the other object cases, a measure path is returned without outer
                // parentheses or an 'as' cast.
                case TabularEditor.TOMWrapper.Measure x: return $@"Model.Tables[""{Escape(x.Table.Name)}""].Measures[""{Escape(x.Name)}""]";
                case TabularEditor.TOMWrapper.Hierarchy x: return $@"(Model.Tables[""{Escape(x.Table.Name)}""].Hierarchies[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Partition x: return $@"(Model.Tables[""{Escape(x.Table.Name)}""].Partitions[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Table x: return $@"(Model.Tables[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Level x: return $@"(Model.Tables[""{Escape(x.Hierarchy.Table.Name)}""].Hierarchies[""{Escape(x.Hierarchy.Name)}""].Levels[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Perspective x: return $@"(Model.Perspectives[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Culture x: return $@"(Model.Cultures[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.DataSource x: return $@"(Model.DataSources[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                // Relationships are looked up by their MetadataIndex number instead of a name, so
                // nothing is escaped here.
                case TabularEditor.TOMWrapper.Relationship x: return $@"(Model.Relationships[{x.MetadataIndex}] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.ModelRole x: return $@"(Model.Roles[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.NamedExpression x: return $@"(Model.Expressions[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.TablePermission x: return $@"(Model.Roles[""{Escape(x.Role.Name)}""].TablePermissions[""{Escape(x.Table.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.CalculationGroup x: return $@"(Model.Tables[""{Escape(x.Table.Name)}""].CalculationGroup as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.Variation x: return $@"(Model.Tables[""{Escape(x.Column.Table.Name)}""].Columns[""{Escape(x.Column.Name)}""].Variations[""{Escape(x.Name)}""] as {model.TabularObject.GetType().Name})";
                case TabularEditor.TOMWrapper.AlternateOf x: return $@"(Model.Tables[""{Escape(x.Column.Table.Name)}""].Columns[""{Escape(x.Column.Name)}""].AlternateOf as {model.TabularObject.GetType().Name})";
                // Type patterns never match null, so a null TabularObject also lands here, along
                // with any type not listed above.
                default: throw new NotSupportedException($"Object type '{model.ObjectType}' is not supported.");
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, because the other order would double
        /// the backslash just added in front of each quote. For example, the name a"b\c becomes
        /// a\"b\\c.
        /// </summary>
        private string Escape(string name)
        {
            return name.Replace(@"\", @"\\").Replace(@"""", @"\""");
        }
    }
}
