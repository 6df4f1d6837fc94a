using System;

namespace TalriZa.Model
{
    /// <summary>
    /// Indexed Type
    /// </summary>
    public enum IndexedType
    {
        /// <summary>
        /// The project
        /// </summary>
        [IndexedFile(0, "Project", "Project", "project.png", "", true, "Data", true, true, false)]
        Project,
        /// <summary>
        /// The folder
        /// </summary>
        [IndexedFile(0, "Folder", "Folder", "BatchFolder.png", "", true, "", true, true, false)]
        Folder,

        /// <summary>
        /// The climate batch file
        /// </summary>
        [IndexedBatchFile(30, "Climate", "Climate", "BatchFileClimate.png", ".el1", false, true, "ClimateBatch")]
        ClimateBatchFile,
        /// <summary>
        /// The surface profile batch file
        /// </summary>
        [IndexedBatchFile(10, "SurfaceProfile", "SurfaceProfile", "BatchFileSurfaceProfile.png", ".el2", false, true, "ProfileBatch")]
        SurfaceProfileBatchFile,
        /// <summary>
        /// The dry film thickness batch file
        /// </summary>
        [IndexedBatchFile(40, "DryFilmThickness", "DryFilmThickness", "BatchFileDryFilmThickness.png", ".el3", false, true, "DryFilmThicknessBatch")]
        DryFilmThicknessBatchFile,
        /// <summary>
        /// The dry film thickness scanning batch file
        /// </summary>
        [IndexedBatchFile(45, "DryFilmThickness", "DryFilmThickness", "BatchFileDryFilmThickness.png", ".el9", false, true, "DryFilmThicknessScanningBatch")]
        DryFilmThicknessScanningBatchFile,
        /// <summary>
        /// The appearance batch file
        /// </summary>
        [IndexedBatchFile(70, "Appearance", "Appearance", "BatchFileAppearance.png", ".el5", false, true, "AppearanceBatch")]
        AppearanceBatchFile,

        /// <summary>
        /// The adhesion batch file
        /// </summary>
        [IndexedBatchFile(60, "Adhesion", "Adhesion", "BatchFileAdhesion.png", ".el13", false, true, "AdhesionBatch")]
        AdhesionBatchFile,
        /// <summary>
        /// The conductivty batch file
        /// </summary>
        [IndexedBatchFile(25, "Conductivity", "Conductivity", "BatchFileConductivity.png", ".el16", false, true, "ConductivityBatch")]
        ConductivtyBatchFile,
        /// <summary>
        /// The material thickness batch file
        /// </summary>
        [IndexedBatchFile(50, "MaterialThickness", "MaterialThickness", "BatchFileMaterialThickness.png", ".el4", false, true, "MaterialThicknessBatch")]
        MaterialThicknessBatchFile,
        /// <summary>
        /// The material velocity batch file
        /// </summary>
        [IndexedBatchFile(55, "MaterialVelocity", "MaterialVelocity", "BatchFileMaterialVelocity.png", ".el14", false, true, "MaterialVelocityBatch")]
        MaterialVelocityBatchFile,
        /// <summary>
        /// The surface cleanliness batch file
        /// </summary>
        [IndexedBatchFile(20, "SurfaceCleanliness", "SurfaceCleanliness", "BatchFileSurfaceCleanliness.png", ".el11", false, true, "SurfaceCleanlinessBatch")]
        SurfaceCleanlinessBatchFile,
        /// <summary>
        /// The PDF file
        /// </summary>
        [IndexedFile(1000, "PDF", "PDF", "PdfFile.png", ".pdf", false, "", true, true, true)]
        PdfFile,
        /// <summary>
        /// The project information file
        /// </summary>
        [IndexedFile(0, "ProjectFile", "Project", "UnknownFile.png", ".elx", false, "", false, false, false)]
        ProjectInfoFile,
        /// <summary>
        /// The collect template file
        /// </summary>
        [IndexedFile(0, "CollectTemplate", "CollectTemplate", "collecttemplates.png", ".ecd", false, "", false, false, false)]
        CollectTemplateFile,
        /// <summary>
        /// The multi collect template file
        /// </summary>
        [IndexedFile(0, "CollectTemplate", "CollectTemplate", "collecttemplates.png", ".ecd2", false, "", false, false, false)]
        MultiCollectTemplateFile,
        /// <summary>
        /// The report template file
        /// </summary>
        [IndexedFile(0, "ReportTemplate", "ReportTemplate", "reporttemplates.png", ".erd", false, "", false, false, false)]
        ReportTemplateFile,
        /// <summary>
        /// The message file
        /// </summary>
        [IndexedFile(5, "Message", "Message", "message.png", ".eln", false, "", true, true, false)]
        MessageFile,
        /// <summary>
        /// The EDF file
        /// </summary>
        [IndexedFile(1005, "EDF", "EDF", "EdfFile.png", ".edf", false, "", true, true, true)]
        EdfFile,

        /// <summary>
        /// The hardness batch file
        /// </summary>
        [IndexedBatchFile(2000, "Hardness", "Hardness", "BatchHardness.png", ".el17", false, true, "HardnessBatch")]
        HardnessBatchFile,
               
        /// <summary>
        /// The other batch file
        /// </summary>
        [IndexedBatchFile(3000, "Other", "Other", "BatchOther.png", ".el6", false, true, "OtherBatch")]
        OtherBatchFile,

        /// <summary>
        /// The duplex batch file
        /// </summary>
        [IndexedBatchFile(80, "Duplex", "Duplex", "BatchFileDuplex.png", ".el18", false, true, "DuplexBatch")]
        DuplexBatchFile,

        /// <summary>
        /// The concrete moisture batch file
        /// </summary>
        [IndexedBatchFile(90, "ConcreteMoisture", "ConcreteMoisture", "BatchFileConcreteMoisture.png", ".el19", false, true, "ConcreteMoistureBatch")]
        ConcreteMoistureBatchFile,

        /// <summary>
        /// The unknown file
        /// </summary>
        [IndexedFile(0, "Unknown", "Unknown", "UnknownFile.png", "", false, "", false, false, false)]
        UnknownFile,
    }
}
