using System.Collections.Generic;
using System;
using System.Drawing.Printing;
using System.Xml.Serialization;
using System.Linq;
using OxyPlot;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace TalriZa.Model
{
	public class ReportBatchInfo
	{
		public ReportBatchInfo()
		{
		}

		/// <summary>
		/// For ReportBatchInfo's created from a report, embedded = false
		/// </summary>
		public ReportBatchInfo(int position, Batch batch, string description, Dictionary<string, Type> unitViaReportId)
		{
			Position = position;
			Batch = batch;
			Description = description;

			if (Batch != null)
			{
				//--- setup default units ---
				for (int i = 0; i < Batch.ColumnCount; ++i)
				{
					BatchColumn col = Batch.GetColumn(i);
					BaseUnits units = col.GetUnits();

					// Looks up the report id whose registered type matches the column's units
					// type; when none matches, the key is null.
					var defaultUnit = unitViaReportId.FirstOrDefault(x => x.Value == units.GetType());
					var displayUnit = unitViaReportId.FirstOrDefault
					(
						x => x.Value == units.DisplayUnit.GetType()
					);

					// One entry per batch column in column order, so ResetBatchUnits can index
					// ColumnUnits by column.
					ColumnUnits.Add(new UnitTuple(defaultUnit.Key, displayUnit.Key));
				}
			}

			// Runs even when there is no batch; it then does nothing.
			ResetBatchUnits(unitViaReportId);
		}

		/// <summary>
		/// Batch info for the report.
		/// </summary>
		[XmlIgnore]
		public Batch Batch { get; set; }

		public string BatchTypeName { get; set; }

		/// <summary>
		/// Stores the full type name but exposes it without the namespace prefix, so the serialized
		/// short name maps back to the full name.
		/// </summary>
		public string MobileBatchTypeName { get => BatchTypeName.Replace("TalriZa.Data.BatchData.", ""); set => BatchTypeName = "TalriZa.Data.BatchData." + value; }

		/// <summary>
		/// The user description of the report.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Indicates whether the batch was saved in the db (false) or is embedded (true), but
		/// has also been saved in the db (optional, the user can change that).
		/// </summary>
		public bool Embedded { get; set; }

		/// <summary>
		/// The path of the db where the embedded batch was saved.
		/// </summary>
		public string EmbeddedBatchFilePath { get; set; }

		/// <summary>
		/// The project name this batch belongs to.
		/// </summary>
		public string EmbeddedProjectName { get; set; }

		/// <summary>
		/// The position of the batch data in the data set.
		/// </summary>
		public int Position { get; set; }

		[XmlIgnore]
		public IBatchStatistics Statistics { get; set; }

		[XmlIgnore]
		public List<UnitTuple> ColumnUnits { get; set; } = new List<UnitTuple>();

		[XmlIgnore]
        public List<int> UnitId { get; set; } = new List<int>();

		/// <summary>
		/// Serialized per-column unit overrides; an empty string means the default from ColumnUnits
		/// is used.
		/// </summary>
		public List<string> DefaultColumnUnits { get; set; } = new List<string>();

		/// <summary>
		/// Only valid after ResetBatchUnits has filled UnitId for this column.
		/// </summary>
		public int GetUnitId(int column)
		{
			return this.UnitId[column];
		}

        public BaseUnits GetUnits(int column)
		{
			return this.Batch.GetColumn(column).GetUnits(this.UnitId[column]);
		}

		/// <summary>
		/// Registers a fresh units instance on each batch column and records its id in UnitId, so
		/// GetUnits returns the report's chosen display unit.
		/// </summary>
		public void ResetBatchUnits(Dictionary<string, Type> unitLookup)
		{
			if (this.Batch != null)
			{
				// Drops overrides for columns the batch no longer has.
				while (this.DefaultColumnUnits.Count > this.Batch.ColumnCount)
				{
					this.DefaultColumnUnits.RemoveAt(this.DefaultColumnUnits.Count - 1);
				}

				for (var col = 0; col < this.Batch.ColumnCount; col++)
				{
					// We need to add the ids so the units are remembered.
					this.UnitId.Add(0);

					if (col >= this.DefaultColumnUnits.Count)
					{
						this.DefaultColumnUnits.Add("");
					}
				}

				for (var col = 0; col < this.Batch.ColumnCount; col++)
				{
					// Columns without an entry in ColumnUnits keep unit id 0.
					if (col < this.ColumnUnits.Count)
					{
						var dataColumn = this.Batch.GetColumn(col);

						BaseUnit displayUnit;
						// Only columns that offer a choice of units take the report's unit; the
						// rest copy the column's own display unit.
						if (dataColumn.GetUnits().HasChoices)
						{
							var defaultUnit = this.ColumnUnits[col].MobileBaseUnitTypeName;
							// A non-empty override in DefaultColumnUnits takes priority over the
							// default in ColumnUnits.
							if (this.DefaultColumnUnits[col] != "") defaultUnit = this.DefaultColumnUnits[col];
							if (unitLookup.TryGetValue(defaultUnit, out var reportUnitType))
							{
								displayUnit = (BaseUnit)Activator.CreateInstance(reportUnitType);
							}
							else
							{
								// Throws if neither the override nor the default names a unit in
								// the lookup.
								throw new Exception("ResetBatchUnits: must contain valid unit");
							}
						}
						else
						{
							displayUnit = (BaseUnit)dataColumn.GetUnits().DisplayUnit.Clone();
						}

						var id = dataColumn.GetNextUnitId();

						if (unitLookup.TryGetValue(this.ColumnUnits[col].MobileBaseUnitsTypeName, out var rt))
						{
							// The units type is built with the chosen display unit as its
							// constructor argument.
							dataColumn.AddUnits(id, (BaseUnits)Activator.CreateInstance(rt, displayUnit));
						}
						else
						{
							throw new Exception("ResetBatchUnits: must contain valid unit");
						}

						this.UnitId[col] = id;
					}
				}
			}
		}
	}

	public struct UnitTuple
	{
		public string BaseUnitsTypeName { get; set; }
		public string BaseUnitTypeName { get; set; }
		/// <summary>
		/// Both names drop or add the same namespace prefix, as MobileBatchTypeName does.
		/// </summary>
		public string MobileBaseUnitsTypeName { get => BaseUnitsTypeName.Replace("TalriZa.Data.BatchData.", ""); set => BaseUnitsTypeName = "TalriZa.Data.BatchData." + value; }

		public string MobileBaseUnitTypeName { get => BaseUnitTypeName.Replace("TalriZa.Data.BatchData.", ""); set => BaseUnitTypeName = "TalriZa.Data.BatchData." + value; }

		public UnitTuple(string baseUnitsTypeName, string baseUnitTypeName)
		{
			BaseUnitsTypeName = baseUnitsTypeName;
			BaseUnitTypeName = baseUnitTypeName;
		}
	}
}
