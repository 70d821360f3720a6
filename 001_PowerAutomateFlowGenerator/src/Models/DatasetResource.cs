/*
 * Names a dataset by id and name. The protected constructor leaves the static Create methods as
 * the only way to build one outside subclasses; the two-argument overload takes the name first,
 * then the id.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class DatasetResource
    {
        public static DatasetResource Create() { return new DatasetResource(); }
        public static DatasetResource Create(string datasetName, string datasetId)
        {
            DatasetResource create = Create();
            create.DatasetId = datasetId;
            create.DatasetName = datasetName;
            return create;
        }
        protected DatasetResource() { }
        public virtual string DatasetId { get; set; }
        public virtual string DatasetName { get; set; }
    }
}
