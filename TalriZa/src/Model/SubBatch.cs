/*
 * Pairs a name with a Batch, both fixed at construction and read under a private lock object.
 * ReportItemReadings shows Name in a sub-batch's title row and builds that block's statistics from
 * Batch.
 */
namespace TalriZa.Model
{
    public class SubBatch
    {
        private readonly Batch _batch;
        private readonly string _name = "";
        private readonly object _padlock = new object();

        public SubBatch(string name, Batch batch)
        {
            this._name = name;
            this._batch = batch;
        }

        public Batch Batch
        {
            get
            {
                lock (_padlock)
                    return _batch;
            }
        }

        public string Name
        {
            get
            {
                lock (_padlock)
                    return _name;
            }
        }
    }
}
