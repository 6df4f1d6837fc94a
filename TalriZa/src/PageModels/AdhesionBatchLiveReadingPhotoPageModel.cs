/*
 * Extends the batch reading photo page model so that it becomes enabled once a live gauge reading
 * arrives. After the base Init runs, it subscribes to "AdhesionReadingMessage", and each message
 * sets the flag and raises change notification for IsEnabled.
 */
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Services;
using System;

namespace TalriZa.PageModels
{
    public class AdhesionBatchLiveReadingPhotoPageModel : AdhesionBatchReadingPhotoPageModel
    {
        /// <summary>
        /// Starts false and nothing here resets it, so IsEnabled stays true after the first
        /// reading.
        /// </summary>
        private bool _isEnabled;

        public AdhesionBatchLiveReadingPhotoPageModel(IMedia media)
            : base(media)
        {
        }

        public bool IsEnabled => _isEnabled;

        public override void Init(IBatchReadingPageModelParameter parameter)
        {
            base.Init(parameter);

            MessagingCenterHelper.Subscribe<Gauge510LiveReading>(this, "AdhesionReadingMessage", HandleLiveReading);
        }

        protected virtual void HandleLiveReading(object gauge, Gauge510LiveReading liveReading)
        {
            _isEnabled = true;
            RaisePropertyChanged(nameof(IsEnabled));
        }
    }
}
