/*
 * Common base for queued cloud-sync actions. It carries the file the action concerns, its owning
 * provider and a count of execution attempts. Progress changes raise ProgressChanged on the main
 * thread.
 */
using Galtadex.Mobile;
using TalriZa.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class CloudActionBase : ICloudAction, IChildItem<ICloudProvider>
    {

        public CloudActionBase(int id, ICloudProvider provider, ICloudFileInfo fileInfo)
        { 
            Id = id;
            Parent = provider;
            FileInfo = fileInfo;
        }

        /// <summary>
        /// Incremented by base Execute; each subclass calls base.Execute first, so every run counts
        /// once, whether or not it succeeds.
        /// </summary>
        public int Attempts { get; set; }
        public ICloudFileInfo FileInfo { get; set; }
        public int Id { get; set; }

        private int _progress;
        public int Progress
        {
            get => _progress;
            // Setting Progress queues the event onto the main thread, so handlers run on the UI
            // thread even when a transfer callback sets it from another thread. Because the event
            // is queued, a handler may read a newer value than the one that triggered it.
            set
            {
                _progress = value;
                Device.BeginInvokeOnMainThread(() => OnProgressChanged());
            }
        }

        public event System.EventHandler<System.EventArgs> ProgressChanged;

        /// <summary>
        /// Direction flag: true for actions that change the cloud side, false for those that change
        /// the local side.
        /// </summary>
        public virtual bool ToCloud => false;


        public virtual bool Execute(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            Attempts++;
            return true;
        }

        protected void OnProgressChanged()
        {
            ProgressChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Keeps the provider reference out of JSON serialization of the action.
        /// </summary>
        [JsonIgnore]
        public ICloudProvider Parent { get; set; }
    }
}
