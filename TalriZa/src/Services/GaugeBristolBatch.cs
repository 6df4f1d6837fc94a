/*
 * Plain data holder for IGaugeBatch with settable reading count, icon, numeric id, indexed type
 * and name, and no validation.
 */
using System;
using TalriZa.Model;
using TalriZa.Services;


namespace TalriZa.Services
{
    public class GaugeBristolBatch : IGaugeBatch
    {

        #region Properties and Constructors
        // Properties
        public int FixedReadings { get; set; }
        public string Icon { get; set; }
        public UInt32 Id { get; set; }
        public IndexedType IndexedType { get; set; }
        public string Name { get; set; }
        #endregion
    }

}
