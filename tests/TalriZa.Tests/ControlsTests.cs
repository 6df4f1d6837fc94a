/*
 * Checks, test by test, the binding, tap, translation, collection and XML helpers that pages rely
 * on. Only the multibinding test needs the UI thread, so only it goes through MainThread.Run; the
 * other tests call the helpers directly. Each test builds its own objects, so no state passes
 * between them.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Galtadex.Mobile;
using TalriZa.Converters;
using TalriZa.Model;
using TalriZa.MVVM;
using TalriZa.Portable;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The controls, resources and collections that the pages bind to.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// A binding source. Selected raises PropertyChanged on every set, even when the value is
        /// unchanged. Editable raises nothing and stays true, so only Selected can change the
        /// multibinding's result.
        /// </summary>
        private class Flags : INotifyPropertyChanged
        {
            private bool _selected;

            public event PropertyChangedEventHandler PropertyChanged;

            public bool Selected
            {
                get => _selected;
                set
                {
                    _selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                }
            }

            public bool Editable { get; set; } = true;
        }

        [Fact]
        public Task MultiBindingWithBooleanAndFollowsEachInput() => MainThread.Run(() =>
        {
            var view = new ContentView();
            // The converter ANDs the two inputs in the order added. With Editable fixed at true,
            // the result follows Selected alone.
            var multiBinding = new Galtadex.Mobile.MultiBinding { Converter = new BooleanAndConverter() };
            multiBinding.Bindings.Add(new Binding(nameof(Flags.Selected)));
            multiBinding.Bindings.Add(new Binding(nameof(Flags.Editable)));
            // The cast picks the SetBinding overload that takes a BindingBase.
            view.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)multiBinding);
            var flags = new Flags();

            // Setting the context evaluates the binding: false AND true gives false, so the view
            // starts hidden.
            view.BindingContext = flags;
            Assert.False(view.IsVisible);

            // The PropertyChanged raised by Selected makes the binding re-evaluate: true AND true
            // makes the view visible.
            flags.Selected = true;
            Assert.True(view.IsVisible);
        });

        [Fact]
        public void MycoLabelButtonRunsItsCommandWithItsParameterWhenTapped()
        {
            object received = null;
            // Both the command and the Clicked event are watched, so one tap must reach each of
            // them exactly once.
            var button = new MycoLabelButton { Command = new Command(p => received = p), CommandParameter = "row 3" };
            var clicks = 0;
            button.Clicked += (s, e) => clicks++;

            // Taps through every tap recognizer on the button. A clicks count of 1 shows that only
            // one recognizer reacts.
            foreach (var recognizer in button.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                recognizer.SendTapped(button);
            }

            Assert.Equal("row 3", received);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void TranslationsComeFromTheResourcesAndFillTheirPlaceholder()
        {
            Assert.Equal("Serial number", AppResources.SerialNumber);
            // ProvideValue is given a null service provider, and Text is the resource key.
            Assert.Equal("Serial number", new TranslateExtension { Text = "SerialNumber" }.ProvideValue(null));
            // Param1 fills the resource's placeholder, which gives "Secondary reading #2".
            Assert.Equal("Secondary reading #2", new TranslateExtension { Text = "SecondaryReading", Param1 = "#2" }.ProvideValue(null));
            Assert.Equal("Live reading", "Live reading".Translate());
            Assert.Equal("3 readings", string.Format(AppResources.XReadings, 3));
        }

        [Fact]
        public void ResetReplacesTheContentWithOneResetEvent()
        {
            var collection = new ObservableCollectionFast<int> { 1, 2 };
            var events = new System.Collections.Generic.List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => events.Add(e.Action);

            // Two old items and three new ones are swapped in with a single Reset event, not one
            // event for each removal and addition.
            collection.Reset(new[] { 7, 8, 9 });

            Assert.Equal(new[] { 7, 8, 9 }, collection);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
        }

        [Fact]
        public void SerializableDictionarySurvivesAnXmlRoundTrip()
        {
            // One entry holds an empty string, so the round trip also covers a value with no text.
            var dictionary = new SerializableDictionary<int, string> { [1] = "first", [20] = "" };
            var serializer = new XmlSerializer(typeof(SerializableDictionary<int, string>));
            var writer = new StringWriter();

            serializer.Serialize(writer, dictionary);
            var read = (SerializableDictionary<int, string>)serializer.Deserialize(new StringReader(writer.ToString()));

            // Both sides are sorted by key, so the check does not depend on the dictionary's
            // enumeration order.
            Assert.Equal(dictionary.OrderBy(p => p.Key), read.OrderBy(p => p.Key));
            // The root element name is the one the serializer gives this generic type. A root with
            // no children reads back as an empty dictionary.
            Assert.Empty((SerializableDictionary<int, string>)serializer.Deserialize(new StringReader(
                "<?xml version=\"1.0\"?><SerializableDictionaryOfInt32String />")));
        }
    }
}
