/*
 * Base page model for pages that show one batch reading, plus the typed parameter that carries the
 * reading to them. Init casts the parameter's reading to T, so Reading holds the default value
 * until Init runs, and the cast throws when the reading is not a T.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class BatchReadingPageModel<T> : FreshBasePageModel<IBatchReadingPageModelParameter> where T : IBatchReading
    {
        private T _reading;

        public BatchReadingPageModel()
        {
        }

        public T Reading
        {
            get
            {
                return _reading;
            }
        }

        public override void Init(IBatchReadingPageModelParameter parameter)
        {
            base.Init(parameter);

            _reading = (T)parameter.Reading;
        }
    }

    public class BatchReadingPageModelParameter<T> : IBatchReadingPageModelParameter where T : IBatchReading
    {
        public BatchReadingPageModelParameter(T reading)
        {
            this.Reading = reading;
        }

        public T Reading { get; }

        /// <summary>
        /// An explicit interface implementation hands the typed reading out through the untyped
        /// interface, which lets Init read it without knowing T.
        /// </summary>
        IBatchReading IBatchReadingPageModelParameter.Reading
        {
            get
            {
                return Reading;
            }
        }
    }
}
