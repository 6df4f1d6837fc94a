/*
 * Checks that each editable report field turns what the user enters into the string that
 * UpdateTemplate stores in the CustomReport. It also checks that a new editable built from that
 * stored string shows the same state again. The report is the only shared state, read back through
 * GetFieldValue, GetFieldText or GetFieldDateTime.
 */
using System;
using System.Drawing;
using System.Globalization;
using TalriZa.Model;
using Xunit;

namespace TalriZa.Tests
{
    public class EditableTests
    {
        /// <summary>
        /// One rectangle is shared by every editable. The tests check stored values only, never
        /// layout.
        /// </summary>
        private static readonly RectangleF Area = new RectangleF(10, 10, 40, 8);

        [Fact]
        public void CheckBoxTapRaisesOnceAndStoresOneOrZero()
        {
            var report = new CustomReport();
            var box = new EditableCheckBox("Done", 0, Area, "0");
            var raised = 0;
            box.ValueUpdated += (s, e) => raised++;

            // The box starts unchecked from the stored "0", so the toggle makes it true and raises
            // the event. Setting true again changes nothing and raises nothing, which is why the
            // count is 1.
            box.Checked = !box.Checked;
            box.Checked = true;
            box.UpdateTemplate(report);

            Assert.Equal(1, raised);
            Assert.Equal("1", report.GetFieldValue("Done"));
            // A new box built from the stored "1" comes back checked.
            Assert.True(new EditableCheckBox("Done", 0, Area, report.GetFieldValue("Done")).Checked);
        }

        [Fact]
        public void RadioButtonOnlyChecksAndWritesItsOwnValue()
        {
            var report = new CustomReport();
            var radio = new EditableRadioButton("Grade", 0, Area, "B", "A");

            // While unchecked, the radio stores an empty field, not its own value.
            radio.Checked = false;
            radio.UpdateTemplate(report);
            Assert.Equal("", report.GetFieldValue("Grade"));

            // Once checked, it stores its own value "B".
            radio.Checked = true;
            radio.UpdateTemplate(report);
            Assert.Equal("B", report.GetFieldValue("Grade"));
        }

        [Fact]
        public void NumberDateAndImageAreStoredAsTheReportReadsThem()
        {
            // Invariant culture, so that "3.5" parses and formats with a dot.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var report = new CustomReport();

            var number = new EditableNumber("Dft", 0, Area, "", 8, "µm", 2) { Value = "3.5" };
            // The stored text carries two decimals and the unit: 3.5 becomes "3.50 µm".
            number.UpdateTemplate(report);
            Assert.Equal("3.50 µm", report.GetFieldText("Dft"));
            // Text that is not a number is stored as typed, without the unit.
            number.Value = "n/a";
            number.UpdateTemplate(report);
            Assert.Equal("n/a", report.GetFieldText("Dft"));

            var date = new EditableDate("On", 0, Area, "", 8);
            Assert.Null(date.DateTimeValue);
            // The value is given in round-trip ("o") form and read back as the same DateTime.
            date.Value = new DateTime(2026, 3, 4, 5, 6, 7).ToString("o", CultureInfo.InvariantCulture);
            date.UpdateTemplate(report);
            Assert.True(report.GetFieldDateTime("On", out var stored));
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), stored);

            var image = new EditableChangeableImage("Photo", 0, Area, ImageAlign.Center, ImageAlign.Center, "");
            // With no stored value, the image data is an empty array, not null.
            Assert.Empty(image.ImageData);
            image.ImageData = new byte[] { 1, 2, 3 };
            image.UpdateTemplate(report);
            // Rebuilt with other alignments, the image still reads the same bytes. Alignment is
            // therefore not part of the stored value.
            Assert.Equal(new byte[] { 1, 2, 3 }, new EditableChangeableImage("Photo", 0, Area, ImageAlign.Near, ImageAlign.Near, report.GetFieldValue("Photo")).ImageData);
        }
    }
}
