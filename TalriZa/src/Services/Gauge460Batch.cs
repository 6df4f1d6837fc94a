/*
 * Holds one gauge batch's settings as plain settable properties implementing IGaugeBatch, with no
 * validation or behavior.
 */
namespace TalriZa.Services
{
    using System;
    using TalriZa.Model;

    public class Gauge460Batch : IGaugeBatch
    {
        public Int32 FixedReadings { get; set; }

        public IndexedType IndexedType { get; set; }

        public String Icon { get; set; }

        public String Name { get; set; }

        public UInt32 Id { get; set; }
    }
}
