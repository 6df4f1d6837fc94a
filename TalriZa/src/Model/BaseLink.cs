/*
 * Defines the base type for report links, the objects that supply names and values to a report
 * page. Each method here is a neutral default: no header options, no name, no value, and no batch
 * or field-name use. Subclasses override what they support. Callers ask GetValue for a number, its
 * unit and its decimal places. When a link has no value it returns false and uses -1 decimal
 * places, meaning none were given. The XmlInclude list lets XmlSerializer write and read these
 * subclasses where a BaseLink is declared.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing;

namespace TalriZa.Model
{
    [XmlInclude(typeof(CalculationLink))]
    [XmlInclude(typeof(FieldLink))]
    [XmlInclude(typeof(LimitLink))]
    [XmlInclude(typeof(ReadingLink))]
    [XmlInclude(typeof(TextLink))]
    [XmlInclude(typeof(DetailLink))]
    [XmlInclude(typeof(StatisticLink))]
    [XmlInclude(typeof(ValueLink))]
    public class BaseLink : ICloneable
    {
        public virtual int HeaderType
        {
            get;
            set;
        }

        public virtual bool IsConfigured
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so subclasses that hold reference-type members must copy
        /// them themselves, as CalculationLink does with its Links list.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual List<string> GetHeaderOptions()
        {
            return new List<string>();
        }

        public virtual SizeF GetInitialiseSize()
        {
            return new SizeF(25, 10);
        }

        public virtual void GetMaxRow(ReportPage page, Dictionary<int, int> maxRow)
        {
        }

        public virtual string GetName(ReportPage page)
        {
            return "";
        }

        public virtual string GetValue(ReportPage page, bool showUnits = false, bool showIndicator = false)
        {
            return "";
        }

        public virtual bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            value = 0;
            unit = "";
            decimalPoints = -1;
            return false;
        }

        public virtual bool IsSame(BaseLink link)
        {
            // Two links count as the same only when their runtime types match exactly and their
            // HeaderType values are equal, so a subclass is never the same as its base.
            return link.GetType() == this.GetType() && HeaderType == link.HeaderType;
        }
        
        // Test if the Base Link directly references the batch to indicate the batch is in use
        public virtual bool UsesBatch(ReportPage page, int batchIndex)
        {
            return false;
        }

        // Test if the base link directly references the link
        public virtual bool UsesLink(ReportPage page, int linkId)
        {
            // The link's id is its index in the parent report, so by default a link uses only
            // itself.
            return page.ParentReport.GetIndexOfLink(this) == linkId;
        }

        // Test is the base link directly references the field name
        public virtual bool UsesFieldName(ReportPage page, string fieldName)
        {
            return false;
        }
    }
}
